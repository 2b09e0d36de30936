using System;
using System.Collections;
using CyroNor;
using CyroNor.Social;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class SocialTests : IDisposable
	{
		public SocialTests()
		{
			EngineLoop.Reset();
			SocialNetwork.Provider = null;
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
			SocialNetwork.SocNetEventHandler onInitialized = e => initialized = true;
			SocialNetwork.SocNetEventHandler onProfiles = e => profiles = (IList)e.Data["data"];
			SocialNetwork.InitializedEvent += onInitialized;
			SocialNetwork.ProfilesEvent += onProfiles;

			SocialNetwork.Init(SocialNetworkType.UNITY_SOCIAL_API);
			SocialNetwork.RequestProfiles(SocialNetwork.ViewerID);
			SocialNetwork.InitializedEvent -= onInitialized;
			SocialNetwork.ProfilesEvent -= onProfiles;

			Assert.True(initialized);
			SocialUserProfile profile = (SocialUserProfile)profiles[0];
			Assert.Equal("1001", profile.id);
			Assert.Equal("Ivan", profile.first_name);
			Assert.Equal("Petrov", profile.last_name);
			Assert.Equal("AN1001", profile.CombinedUserID);
		}

		[Fact]
		public void UnitySocialSignInFailsWithoutTheLocalPlayer()
		{
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", null);
			bool failed = false;
			SocialNetwork.SocNetEventHandler onFailed = e => failed = true;
			SocialNetwork.InitializationFailedEvent += onFailed;

			SocialNetwork.Init(SocialNetworkType.UNITY_SOCIAL_API);
			SocialNetwork.InitializationFailedEvent -= onFailed;

			Assert.True(failed);
			Assert.False(SocialNetwork.Initialized);
		}

		// VK signs the viewer in by the token alone: until users.get answers, their profile reads as null and their page
		// is not shown.
		[Fact]
		public void VkViewerProfileAndPageWaitForTheViewersProfile()
		{
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", "1001;Ivan;Petrov;male");
			com.playGenesis.VkUnityPlugin.VKToken.ResetToken();
			SocialNetwork.Init(SocialNetworkType.VKONTAKTE);

			Assert.True(SocialNetwork.Initialized);
			Assert.Null(SocialNetwork.ViewerProfile);
			SocialNetwork.ShowUserPage("1001");
			SocialNetwork.RequestProfiles(SocialNetwork.ViewerID);
			Assert.Equal("Ivan", SocialNetwork.ViewerProfile.first_name);
		}
	}
}
