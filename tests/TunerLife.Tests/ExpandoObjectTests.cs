/*
 * Checks the JSON handling of ExpandoObject. It reads a login reply into typed values, writes a
 * request and reads it back with the same values and member order, and parses text that is not a
 * JSON object to null. The assembly attribute makes xUnit run all the test collections of this
 * assembly one after another.
 */
using System;
using System.Collections;
using CyroNor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TunerLife.Tests
{
	public class ExpandoObjectTests
	{
		[Fact]
		public void ServerReplyReadsBackAsServerOnResponseAndOnLoginRead()
		{
			ExpandoObject data = ExpandoObject.FromJSONString(
				"{\"type\":\"user.login\",\"errorCode\":\"ok\",\"id\":5,\"chatHost\":\"127.0.0.1\",\"chatPort\":8001,\"isBot\":false," +
				"\"timeLeft\":12.5,\"serverNotify\":[{\"type\":\"user.level\",\"level\":2}]}");

			Assert.Equal("user.login", (string)data["type"]);
			// An IndexOf of 0 means the error code starts with "ok".
			Assert.Equal(0, ((string)data["errorCode"]).IndexOf("ok"));
			Assert.Equal("5", Convert.ToString(data["id"]));
			Assert.True(data.HasMember("chatHost") && (int)data["chatPort"] > 0);
			Assert.False((bool)data["isBot"]);
			Assert.Equal(12.5f, (float)data["timeLeft"]);
			// An absent member reads as null rather than throwing.
			Assert.Null(data["tutorialStage"]);
			Assert.False(data.HasMember("tutorialStage"));
			foreach (ExpandoObject d in (ArrayList)data["serverNotify"])
				Assert.Equal(2, (int)d["level"]);
		}

		[Fact]
		public void RequestGoesOutAsJsonAndComesBackWithTheSameValues()
		{
			ExpandoObject eo = new ExpandoObject();
			eo.SetMember("name", "Иван \"Ghost\"");
			eo["register"] = true;
			eo["gender"] = 1;
			// 3000000000 is above the int range, so it has to come back as a long.
			eo["_clientTime"] = 3000000000L;
			eo["power"] = 1.5f;
			eo["info"] = null;
			ExpandoObject car = new ExpandoObject();
			car["items"] = new ArrayList { 1, "two" };
			eo["car"] = car;

			ExpandoObject back = ExpandoObject.FromJSONString(eo.ToJSONString());

			Assert.Equal("Иван \"Ghost\"", back["name"]);
			Assert.Equal(true, back["register"]);
			Assert.Equal(1, back["gender"]);
			Assert.Equal(3000000000L, back["_clientTime"]);
			Assert.Equal(1.5f, back["power"]);
			Assert.True(back.HasMember("info"));
			Assert.Null(back["info"]);
			Assert.Equal(new ArrayList { 1, "two" }, ((ExpandoObject)back["car"])["items"]);
			// Member names come back in the order they were set.
			Assert.Equal(new[] { "name", "register", "gender", "_clientTime", "power", "info", "car" }, back.GetDynamicMemberNames());
		}

		[Fact]
		public void TextThatIsNoObjectGivesNull()
		{
			// An array is valid JSON but not an object, so it also gives null.
			Assert.Null(ExpandoObject.FromJSONString("[1,2]"));
			Assert.Null(ExpandoObject.FromJSONString("not json"));
		}
	}
}
