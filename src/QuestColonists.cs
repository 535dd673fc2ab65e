/*
 * Declares no members, so all behaviour comes from the Quest base class.
 */
using UnityEngine;

public class QuestColonists : Quest
{
}
