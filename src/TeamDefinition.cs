using System.Collections.Generic;

/// <summary>
/// One team slot during team assignment: how many it holds, how many are in it, and the parties
/// (player property "partyId") already placed in it.
/// </summary>
public struct TeamDefinition {
	public int id;
	public int capacity;
	public int occupancy;
	public List<string> parties;
}
