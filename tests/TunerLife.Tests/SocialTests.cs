/*
 * Tests the static SocialNetwork front with its Unity social, OK and VK providers. Each test sets
 * the local player and friends through the TUNERLIFE_LOCAL_PLAYER and TUNERLIFE_FRIENDS
 * environment variables, with entries split by commas and fields by semicolons. Handlers go onto
 * SocialNetwork's static events around the calls and come off afterwards. The assertions follow
 * the calls directly, with no wait. xUnit builds a new instance for each test, so the constructor
 * resets the engine loop and statics before it, and Dispose clears the local player and the VK
 * token after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CyroNor;
using CyroNor.Social;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

namespace TunerLife.Tests
{
	public class SocialTests : IDisposable
	{
		public SocialTests()
		{
			EngineLoop.Reset();
			// No handler of an earlier test's game answers these networks' events.
			TestGame.ResetStatics();
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", null);
			com.playGenesis.VkUnityPlugin.VKToken.ResetToken();
		}

		[Fact]
		public void UnitySocialSignInGivesTheLocalPlayersProfile()
		{
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", "1001;Ivan;Petrov;male");
			bool initialized = false;
			IList profiles = null;
			// The handlers are kept in locals so the same delegates can be taken off the static
			// events again.
			SocialNetwork.SocNetEventHandler onInitialized = e => initialized = true;
			SocialNetwork.SocNetEventHandler onProfiles = e => profiles = (IList)e.Data["data"];
			SocialNetwork.InitializedEvent += onInitialized;
			SocialNetwork.ProfilesEvent += onProfiles;

			SocialNetwork.Init(SocialNetworkType.UNITY_SOCIAL_API);
			SocialNetwork.RequestProfiles(SocialNetwork.ViewerID);
			// They come off before the assertions, so a failed assertion leaves no handler behind
			// on the static events.
			SocialNetwork.InitializedEvent -= onInitialized;
			SocialNetwork.ProfilesEvent -= onProfiles;

			Assert.True(initialized);
			SocialUserProfile profile = (SocialUserProfile)profiles[0];
			Assert.Equal("1001", profile.id);
			Assert.Equal("Ivan", profile.first_name);
			Assert.Equal("Petrov", profile.last_name);
			// CombinedUserID is the id with the AN prefix, so 1001 gives AN1001.
			Assert.Equal("AN1001", profile.CombinedUserID);
		}

		[Fact]
		public void UnitySocialSignInFailsWithoutTheLocalPlayer()
		{
			// With no local player, InitializationFailedEvent fires and Initialized stays false.
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", null);
			bool failed = false;
			SocialNetwork.SocNetEventHandler onFailed = e => failed = true;
			SocialNetwork.InitializationFailedEvent += onFailed;

			SocialNetwork.Init(SocialNetworkType.UNITY_SOCIAL_API);
			SocialNetwork.InitializationFailedEvent -= onFailed;

			Assert.True(failed);
			Assert.False(SocialNetwork.Initialized);
		}

		// Two loads of other players' profiles on the Unity social network at once: each answer goes to its own request.
		[Fact]
		public void UnitySocialProfileLoadsAnswerEachTheirOwnRequest()
		{
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", "1001;Ivan;Petrov;male");
			Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", "1002;Anna;Smirnova;female,1003;Oleg;Sidorov;male");
			LateUsers platform = new LateUsers();
			// Making this platform active lets the provider's user loads queue in it until Answer
			// is called.
			Social.Active = platform;
			try
			{
				ProfileRequester provider = new ProfileRequester();
				provider.Init();
				string anna = null, oleg = null;
				provider.Request("1002", data => anna = ((SocialUserProfile)((IList)data["data"])[0]).first_name);
				provider.Request("1003", data => oleg = ((SocialUserProfile)((IList)data["data"])[0]).first_name);
				// Both requests are still open at this point; Answer runs the queued loads in
				// order, first Anna's and then Oleg's.
				platform.Answer();

				Assert.Equal(new[] { "Anna", "Oleg" }, new[] { anna, oleg });
			}
			finally
			{
				// Social.Active goes back to null even if the test fails.
				Social.Active = null;
				Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", null);
			}
		}

		/// <summary>The engine's platform, whose user loads answer later, when the test says.</summary>
		private class LateUsers : ISocialPlatform
		{
			/// <summary>
			/// Unity's built-in Local platform, which gives localUser and runs the loads once
			/// Answer is called.
			/// </summary>
			private readonly ISocialPlatform mPlatform = new Local();
			private readonly List<Action> mAnswers = new List<Action>();

			public ILocalUser localUser
			{
				get { return mPlatform.localUser; }
			}

			public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
			{
				// The load is not started here: a closure holding its ids and callback is queued
				// instead.
				mAnswers.Add(() => mPlatform.LoadUsers(userIDs, callback));
			}

			public void Answer()
			{
				// Runs the queued loads in the order they were added; the list is not cleared, so
				// a second Answer would run them again.
				mAnswers.ForEach(answer => answer());
			}
		}

		private class ProfileRequester : UnitySocialAPIProvider
		{
			/// <summary>
			/// Calls DoRequestProfiles for one id with a callback of its own, so two requests can
			/// be told apart.
			/// </summary>
			public void Request(string id, DataCallback callback)
			{
				DoRequestProfiles(new[] { id }, callback);
			}
		}

		// OK friends: over a hundred come in portions of a hundred, each with their big picture; with none, the list
		// still answers, empty.
		[Fact]
		public void OkFriendListsComeInHundredsWithTheBigPictureAndAnswerEmptyWithNoFriends()
		{
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", "1001;Ivan;Petrov;male");
			// Ids 2000 to 2100 make 101 friends, one more than a portion holds; a count of 101 in
			// the first list shows that both portions reach FriendsEvent as one list.
			Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", string.Join(",", Enumerable.Range(2000, 101).Select(id => id + ";Friend;" + id + ";male")));
			// Signing out of OK before and after the test keeps a sign-in from carrying over
			// between tests.
			Odnoklassniki.OK.Logout();
			List<IList> lists = new List<IList>();
			SocialNetwork.SocNetEventHandler onFriends = e => lists.Add((IList)e.Data["data"]);
			SocialNetwork.FriendsEvent += onFriends;
			try
			{
				SocialNetwork.Init(SocialNetworkType.ODNOKLASSNIKI);
				SocialNetwork.RequestFriends();
				Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", null);
				// The second round runs with no friends and a cleared provider, and must still
				// raise FriendsEvent once, with an empty list.
				SocialNetwork.Provider = null;
				SocialNetwork.Init(SocialNetworkType.ODNOKLASSNIKI);
				SocialNetwork.RequestFriends();
			}
			finally
			{
				SocialNetwork.FriendsEvent -= onFriends;
				Odnoklassniki.OK.Logout();
				Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", null);
			}

			// There are exactly two answers: 101 friends, then 0.
			Assert.Equal(new[] { 101, 0 }, lists.Select(list => list.Count));
			Assert.All(lists[0].Cast<SocialUserProfile>(), friend => Assert.StartsWith("http://", friend.photo_big));
		}

		// VK signs the viewer in by the token alone: until users.get answers, their profile reads as null and their page
		// is not shown. A load that VK refuses (the token gone) ends, so the next one answers; the online friends' ids
		// come as numbers, and with no one online the answer still comes.
		[Fact]
		public void VkProfileLoadsAnswerAfterTheViewersProfileAnErrorAndForOnlineFriends()
		{
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", "1001;Ivan;Petrov;male");
			Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", "1002;Anna;Smirnova;female;app");
			// The token is reset first so the sign-in starts without a token left by an earlier
			// test.
			com.playGenesis.VkUnityPlugin.VKToken.ResetToken();
			SocialNetwork.Init(SocialNetworkType.VKONTAKTE);

			Assert.True(SocialNetwork.Initialized);
			Assert.Null(SocialNetwork.ViewerProfile);
			SocialNetwork.ShowUserPage("1001");
			SocialNetwork.RequestProfiles(SocialNetwork.ViewerID);
			Assert.Equal("Ivan", SocialNetwork.ViewerProfile.first_name);

			List<IList> profiles = new List<IList>();
			List<DataEventArgs> online = new List<DataEventArgs>();
			SocialNetwork.SocNetEventHandler onProfiles = e => profiles.Add((IList)e.Data["data"]);
			SocialNetwork.SocNetEventHandler onOnline = e => online.Add(e);
			SocialNetwork.ProfilesEvent += onProfiles;
			SocialNetwork.OnlineFriendsEvent += onOnline;
			try
			{
				// A null user_id makes VK refuse the first load; the second load, with 1001 put
				// back, must still answer.
				com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.user_id = null;
				SocialNetwork.RequestProfiles("1002");
				com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.user_id = "1001";
				SocialNetwork.RequestProfiles("1002");

				((VKProvider)SocialNetwork.Provider).RequestOnlineFriends();
				// The second online-friends request runs with no friends and must still answer,
				// which makes two answers.
				Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", null);
				((VKProvider)SocialNetwork.Provider).RequestOnlineFriends();
			}
			finally
			{
				SocialNetwork.ProfilesEvent -= onProfiles;
				SocialNetwork.OnlineFriendsEvent -= onOnline;
				Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", null);
			}

			Assert.Equal("Anna", ((SocialUserProfile)profiles.Last()[0]).first_name);
			Assert.Equal(2, online.Count);
			// Only the first online answer is checked, and it holds Anna.
			Assert.Equal("Anna", ((SocialUserProfile)((IList)online[0].Data["data"])[0]).first_name);
		}
	}
}
