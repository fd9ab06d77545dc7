/*
 * Rule change that gives each player's cards to another player, so that no one keeps their own
 * hand. Apply first builds a random mapping with no fixed point, then copies every character's
 * cards into TempLists, and only then clears and refills each receiving character. Copying before
 * any RemoveAllCards keeps the source hands intact.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class LendAHand : BaseRuleChange {
	
	List<List<BaseRuleChange>> AllLists = new List<List<BaseRuleChange>>();
	/// <summary>
	/// TempLists[i] holds a copy of player i's cards until they are handed to character
	/// in_SwapOrder[i].
	/// </summary>
	List<List<BaseRuleChange>> TempLists = new List<List<BaseRuleChange>>();

	int[] in_SwapOrder = new int[4];

	/// <summary>
	/// Fetched once, when the rule object is constructed, not when Apply runs.
	/// </summary>
	Player[] players = ManualSingleton<PlayerManager>.Instance.Players;
	
	public LendAHand() {
		this.Name = "LendAHand";
		RuleType = RuleCatagory.Permanent;
		RuleFlags = RuleFlags.Consumable;
	}
	
	public override void Apply() {
		AllLists.Add (new List<BaseRuleChange>());
		AllLists.Add (new List<BaseRuleChange>());
		AllLists.Add (new List<BaseRuleChange>());
		AllLists.Add (new List<BaseRuleChange>());

		TempLists.Add (new List<BaseRuleChange>());
		TempLists.Add (new List<BaseRuleChange>());
		TempLists.Add (new List<BaseRuleChange>());
		TempLists.Add (new List<BaseRuleChange>());

		RandomiseOrder ();

		FillTempLists ();

		for ( int i = 0; i < players.Length; i++ ) {
			// With order 201, player 0's cards go to character 2, player 1's to character 0, and
			// player 2's to character 1.
			ManualSingleton<GameplayManager>.Instance.PlayerCharacters[in_SwapOrder[i]].RemoveAllCards();
			ManualSingleton<GameplayManager>.Instance.PlayerCharacters[in_SwapOrder[i]].RecieveNewCards (TempLists[i]);
		}
	}

	/// <summary>
	/// Two players simply swap. For three or four players, each pass builds a random permutation by
	/// drawing indices until one still in OrderedOrder comes up, then removing it. Passes repeat
	/// until CheckOrderForValidity accepts. The fresh all-zero array fails that check, so at least
	/// one pass runs. Any other player count leaves every entry 0.
	/// </summary>
	public void RandomiseOrder () {
		in_SwapOrder = new int[players.Length];
		List<int> OrderedOrder = new List<int>();
		
		if ( players.Length == 2 ) {
			in_SwapOrder[0] = 1;
			in_SwapOrder[1] = 0;
		}
		else if ( players.Length == 3 ) {
			// For three players, only the orders 120 and 201 pass.
			while ( !CheckOrderForValidity() ) {
				OrderedOrder.Add (0);
				OrderedOrder.Add (1);
				OrderedOrder.Add (2);
				
				for ( int i = 0; i < 3; i++ ) {
					bool check = false;
					while ( !check ) {
						in_SwapOrder[i] = Random.Range (0, players.Length );
						
						for ( int j = 0; j < OrderedOrder.Count; j++ ) {
							if( in_SwapOrder[i] == OrderedOrder[j] ) {
								check = true;
								
								for ( int z = 0; z < OrderedOrder.Count; z++ ) {
									if( OrderedOrder[z] == in_SwapOrder[i] ) {
										OrderedOrder.Remove (OrderedOrder[z] );
										check = true;
										break;
									}
								}
							}
						}
					}
				}
			}
		}
		else if ( players.Length == 4 ) {
			while ( !CheckOrderForValidity() ) {
				OrderedOrder.Add (0);
				OrderedOrder.Add (1);
				OrderedOrder.Add (2);
				OrderedOrder.Add (3);
				
				for ( int i = 0; i < 4; i++ ) {
					bool check = false;
					while ( !check ) {
						in_SwapOrder[i] = Random.Range (0, players.Length );
						
						for ( int j = 0; j < OrderedOrder.Count; j++ ) {
							if( in_SwapOrder[i] == OrderedOrder[j] ) {
								check = true;
								
								for ( int z = 0; z < OrderedOrder.Count; z++ ) {
									if( OrderedOrder[z] == in_SwapOrder[i] ) {
										OrderedOrder.Remove (OrderedOrder[z] );
										check = true;
										break;
									}
								}
							}
						}
					}
				}
			}
		}
		string s = null;
		for ( int i = 0; i < players.Length; i++ ) {
			s += in_SwapOrder[i].ToString();
		}

		Debug.Log (s);
	}

	public void FillTempLists () {
		for ( int i = 0; i < players.Length; i++ ) {
			for ( int z = 0; z < ManualSingleton<GameplayManager>.Instance.PlayerCharacters[i].RuleChangeCount; z++ ) {
				TempLists[i].Add (ManualSingleton<GameplayManager>.Instance.PlayerCharacters[i].RuleChangeAtIndex(z));
			}

			for ( int y = 0; y < TempLists[i].Count; y++ ) {
				Debug.Log( i + " " + TempLists[i][y].Name );
			}
		}
	}

	/// <summary>
	/// True only when no index maps to itself: 1032 passes, while 1023 fails at index 2.
	/// </summary>
	public bool CheckOrderForValidity () {
		bool AllChecked = true;
		
		for ( int i = 0; i < players.Length; i++ ) {
			if ( in_SwapOrder[i] == i ) {
				AllChecked = false;
				break;
			}
		}
		
		if ( AllChecked ) {
			return true;
		}
		
		return false;
	}
}
