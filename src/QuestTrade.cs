/*
 * Adds nothing to Quest; every behaviour is inherited.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestTrade : Quest
{
}
