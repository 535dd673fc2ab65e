/*
 * Turns a config node into a table of per-town resource flags for an editor component. Each child
 * node's name is read as a fixed-width row of characters, one per resource in field order, and an
 * 'x' marks that resource as valid in that town. Load replaces the caller's array through its ref
 * parameter, and GameResourceEditor only holds the result for display or editing.
 */
using UnityEngine;
using TNet;

namespace EditorOnly
{
	[System.Serializable]
	public class TownResources
	{
		// Number of resources
		public const int count = 23;

		// Boolean value indicating whether a resource is valid in a given town
		public bool granite = true;
		public bool lumber = true;
		public bool iron = true;
		public bool coal = true;
		public bool glass = true;
		public bool tools = true;
		public bool crafts = true;
		public bool gems = true;
		public bool fish = true;
		public bool meat = true;
		public bool wheat = true;
		public bool produce = true;
		public bool spices = true;
		public bool rice = true;
		public bool salt = true;
		public bool tobacco = true;
		public bool fur = true;
		public bool leather = true;
		public bool wool = true;
		public bool silk = true;
		public bool cotton = true;
		public bool incense = true;
		public bool snakeskins = true;

		// Load from a DataNode
		static public void Load (DataNode node, ref TownResources[] resources)
		{
			// On a null node or one without children, an error is logged and the caller's array is
			// left as it was.
			if (node == null || node.children.size == 0)
			{
				Debug.LogError("No nodes to work with");
				return;
			}

			// One slot per child, so the row order in the node becomes the town index.
			resources = new TownResources[node.children.size];

			for (int x = 0; x < node.children.size; ++x)
			{
				DataNode n = node.children[x];

				// Returning here stops the whole load: rows already parsed stay filled, while this
				// slot and every later one remain null.
				if (n.name.Length < count)
				{
					Debug.LogError("At least " + count + " characters expected in the Production section of the Config file");
					return;
				}

				TownResources ents = new TownResources();

				resources[x] = ents;

				// Character i of the name drives the i-th field, and any character other than 'x'
				// gives false; for a row beginning "x.x", granite is true, lumber false and iron
				// true. Characters past index 22 are ignored.
				ents.granite	= (n.name[0] == 'x');
				ents.lumber		= (n.name[1] == 'x');
				ents.iron		= (n.name[2] == 'x');
				ents.coal		= (n.name[3] == 'x');
				ents.glass		= (n.name[4] == 'x');
				ents.tools		= (n.name[5] == 'x');
				ents.crafts		= (n.name[6] == 'x');
				ents.gems		= (n.name[7] == 'x');
				ents.fish		= (n.name[8] == 'x');
				ents.meat		= (n.name[9] == 'x');
				ents.wheat		= (n.name[10] == 'x');
				ents.produce	= (n.name[11] == 'x');
				ents.spices		= (n.name[12] == 'x');
				ents.rice		= (n.name[13] == 'x');
				ents.salt		= (n.name[14] == 'x');
				ents.tobacco	= (n.name[15] == 'x');
				ents.fur		= (n.name[16] == 'x');
				ents.leather	= (n.name[17] == 'x');
				ents.wool		= (n.name[18] == 'x');
				ents.silk		= (n.name[19] == 'x');
				ents.cotton		= (n.name[20] == 'x');
				ents.incense	= (n.name[21] == 'x');
				ents.snakeskins	= (n.name[22] == 'x');
			}
		}
	}

	public class GameResourceEditor : MonoBehaviour
	{
		// Table of resources
		public TownResources[] resources;
	}
}
