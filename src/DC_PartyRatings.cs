/*
 * Groups several rating lists, a king entry and the player's own rating figures; each DC_Rating
 * entry is built from a list item by DataClass.Parse and may carry network info.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DC_PartyRatings : DataClass
{
	public DC_Rating king;
	public List<DC_Rating> races0;
	public List<DC_Rating> races1;
	public List<DC_Rating> ratings;
	public List<DC_Rating> euroRatings;
	public List<DC_Rating> eloRatings;
	public int reputationGainedToday;
	public int eloRating;
	public int bestRaceResult0;
	public int bestRaceResult1;
}

[Serializable]
public class DC_Rating
{
	public string name;
	public string networkid;
	public int rating;
    public int userid;
    public DC_NetworkInfo networkinfo;
}
