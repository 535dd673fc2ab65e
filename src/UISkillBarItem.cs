/*
 * Drag-and-drop item type that adds nothing to UIDragDropItem.
 */
using UnityEngine;

public class UISkillBarItem : UIDragDropItem
{

}
