/*
 * Declares a Buff subclass with no members, so everything it does comes from Buff.
 */
using UnityEngine;

public class BuffInvisibility : Buff
{
}
