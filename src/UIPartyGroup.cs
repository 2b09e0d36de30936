/*
 * Fills a group's rank slots from a rating list and places the player among them. DoSetData pads
 * the list to six entries, walks it rank by rank and waits for each UIPartyItem to load; loaded
 * turns true after every slot is done.
 */
using System;
using System.Collections;
using CyroNor.TunerLife;
using UnityEngine;
using System.Collections.Generic;

public class UIPartyGroup : MonoBehaviour
{
	public UIPartyItem[] partyItems;
	
	private bool playerSetted;

	internal bool loaded {
		get; private set;
	}

	public void SetData(string ratingName, List<DC_Rating> data, int playerRating) {
		StartCoroutine(DoSetData(ratingName, data, playerRating));
	}

    private IEnumerator DoSetData(string ratingName, List<DC_Rating> data, int playerRating) {

		loaded = false;
        playerSetted = false;

        // The padding is appended to the caller's list, and partyItems needs a slot for every
        // entry.
        if (data.Count < 6)
        {
            // ADDING DUMMY ITEMS
            for (int i = data.Count; i < 6; i++)
            {
                DC_Rating rate = new DC_Rating();
                data.Add(rate);
            }
        }
		
		// Проверяем что игрок в загруженных данных
        for (int index = 1; index <= data.Count; index++)
		{
            DC_Rating rating = data[index - 1];
			UIPartyItem item = partyItems[index-1];
			
			int entryValue = rating.rating;
			int playerValue = playerRating;
			
			// Инвертируем рейтинг для гонок
			if (ratingName == "races0" || ratingName == "races1")
			{
				// Negation makes smaller raw values rank higher. A zero player value is placed
				// just below each entry; for example, entry 40 gives -40 against -41.
				entryValue = -entryValue;
				playerValue = -playerValue;

                if(playerValue == 0)
                    playerValue = entryValue - 1;
			}

            // At the first entry not above the player, the player takes that rank and later
            // entries keep their own index; at rank 6 the player shows with place 0. For example,
            // 100, 80 and 60 with player 70 show 100, 80, the player at 3, and the fourth entry at
            // 4.
            if ((entryValue > playerValue && index < 6) || playerSetted)
			{
                item.SetData(index, ratingName, rating);
				item.frame.SetActive(false);
			}
			else
			{ // 用player填充
				DC_Rating playerEntry = new DC_Rating();
				playerEntry.networkinfo = Player.Data.networkInfo;
				playerEntry.rating = playerRating;
				
                if (index == 6)
				{ // 不在这儿
					item.SetData(0, ratingName, playerEntry);
				}
				else
				{ // 玩家就是用来填充这个位置的
					item.SetData(index, ratingName, playerEntry);
				}
				playerSetted = true;
			}

			while (!item.loaded)
				yield return new WaitForFixedUpdate();
		}

		loaded = true;
	}
}
