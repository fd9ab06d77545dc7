using System;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// A level of a character's campaign: the level to load, its place on the campaign map and the
/// challenge played on it. Read from the campaign data; the handle is unique over all campaigns.
/// </summary>
[Serializable]
public class CampaignLevelDefinition : LevelDefinition
{
	[JsonMember]
	[SerializeField]
	protected Vector3 _position; // Local position of the level's panel on the campaign map

	[JsonMember]
	[SerializeField]
	protected float _rotation; // Tilt of the panel about z, in degrees

	[JsonMember]
	[SerializeField]
	protected float _challengeTime = 120f; // Length of the challenge in seconds

	[JsonMember]
	[SerializeField]
	protected string _startingGametype = "KingOfTheHill"; // Game type played for the whole challenge

	[JsonMember]
	[SerializeField]
	protected int _startingPointValue = 5; // Points per award when the challenge starts

	[JsonMember]
	[SerializeField]
	protected MatchStatistic[] _statsToShow = new MatchStatistic[0]; // Stats listed on the results screen

	[JsonMember]
	[SerializeField]
	protected int _pointsForGold = 100;

	[JsonMember]
	[SerializeField]
	protected int _pointsForSilver = 75;

	[JsonMember]
	[SerializeField]
	protected int _pointsForBronze = 50;

	public Vector3 Position { get { return _position; } }
	public float Rotation { get { return _rotation; } }
	public float ChallengeTime { get { return _challengeTime; } }
	public string StartingGametype { get { return _startingGametype; } }
	public int StartingPointValue { get { return _startingPointValue; } }
	public MatchStatistic[] StatsToShow { get { return _statsToShow; } }
	public int PointsForGold { get { return _pointsForGold; } }
	public int PointsForSilver { get { return _pointsForSilver; } }
	public int PointsForBronze { get { return _pointsForBronze; } }
}
