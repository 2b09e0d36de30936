/*
 * Plays a new player through the styling screen: buys a paint and a disk, is refused a second disk
 * for lack of money, then saves and deletes a graffiti whose served image is fetched over HTTP
 * from the server's upload address. A second test parses a vinyl record from JSON and checks each
 * sticker's colour.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using CyroNor.TunerLife;
using CyroNor.Utils;
using Xunit;

namespace TunerLife.Tests
{
	public class StylingTests
	{
		[Fact]
		public void PaintAndDisksAreBoughtUntilTheMoneyEndsAndTheGraffitiIsUploadedWithItsKeyThenDeleted()
		{
			using (TestGame game = new TestGame("4015;Anna;Smirnova;female"))
			{
				game.Play();
				game.Tap("SceneSet Styling");
				Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.Styling));
				GarageScene back = UnityEngine.Object.FindObjectsOfType<GarageScene>().Single(scene => scene.sceneType == GarageSceneType.Styling);
				// The car's texture becomes a RenderTexture once its composite is built; capturing
				// it next lets the paint step prove a new one replaced it.
				Assert.True(game.RunUntil(() => back.textureCar.mainTexture is UnityEngine.RenderTexture));
				UnityEngine.Texture composite = back.textureCar.mainTexture;
				// The third paint is Black at 1 gold; the second and third disks cost 3 and 10 gold, of the 5 a new player has.
				game.Tap("UIStyling Paints");
				game.Tap("UIStylingItem#3 Select");
				game.Tap("UIStylingWindow Buy");
				// 5 gold minus the 1-gold paint leaves 4.
				Assert.True(game.RunUntil(() => global::Player.UserInfo.carColorID == 3 && global::Player.UserInfo.moneyEU == 4));
				// The car in its new colour is composed anew, and the composite it replaces is released.
				Assert.True(game.RunUntil(() => back.textureCar.mainTexture != composite && composite == null));
				game.Tap("UIStyling Disks");
				game.Tap("UIStylingItem#2 Select");
				game.Tap("UIStylingWindow Buy");
				// The 3-gold disk leaves 1 gold, and it must show as both the current disk and an
				// owned one.
				Assert.True(game.RunUntil(() => global::Player.UserInfo.carDiskID == 2 && global::Player.UserInfo.carDisks.Contains(2) && global::Player.UserInfo.moneyEU == 1));
				game.Tap("UIStylingItem#3 Select");
				game.Tap("UIStylingWindow Buy");
				UILabel message = UnityEngine.Object.FindObjectOfType<UIMessageWindow>().labelMessage;
				Assert.True(game.RunUntil(() => message.text == LocaleManager.GetString("NOT_ENOUGH_MONEY")));
				// The refused 10-gold disk takes nothing, so the 1 gold left stays.
				Assert.Equal(1, global::Player.UserInfo.moneyEU);

				int id = global::Player.UserInfo.infoUID;
				string graffiti = AppConfig.UploadServerAddress + "upload/custom/0/" + id + "_0.png";
				using (HttpClient http = new HttpClient())
				{
					// The image served before any save is the baseline that the save and delete
					// steps compare against.
					byte[] blank = http.GetByteArrayAsync(graffiti).Result;
					game.Tap("SceneSet CarFront");
					Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.CarFront));
					game.Tap("CarFront GraffitiEditShow");
					game.Tap("UIGraffiti Save");
					// Each poll makes a fresh blocking request, so the check passes only once the
					// served image differs from the baseline.
					Assert.True(game.RunUntil(() => !http.GetByteArrayAsync(graffiti).Result.SequenceEqual(blank)));
					// Without the key that customize.getKey gave, an upload is refused.
					Assert.Equal(HttpStatusCode.Forbidden, http.PostAsync(AppConfig.GetDrawingImageUploadPath(id, id, 0, "0", false), new ByteArrayContent(new byte[1])).Result.StatusCode);
					game.Tap("CarFront GraffitiEditShow");
					game.Tap("UIGraffiti Delete");
					// Deleting brings the served image back to the baseline bytes.
					Assert.True(game.RunUntil(() => http.GetByteArrayAsync(graffiti).Result.SequenceEqual(blank)));
				}
			}
		}

		[Fact]
		public void AVinylsStickersKeepTheirColour()
		{
			DC_Vinyl vinyl = DataClass.Parse<DC_Vinyl>(CyroNor.ExpandoObject.FromJSONString("{\"carVinylID\":7,\"list\":[" +
				"{\"stringID\":\"flame\",\"color\":16711680,\"index\":1},{\"stringID\":\"star\",\"color\":255.0,\"index\":2}]}"));
			Assert.Equal(7, vinyl.carVinylID);
			// One colour is written as the integer 16711680 and one as 255.0, and both must come
			// out as the same numbers.
			Assert.Equal(new[] { 16711680.0, 255.0 }, vinyl.list.Select(sticker => sticker.color));
		}
	}
}
