namespace CyroNor.TunerLife.Net
{
	/// <summary>
	/// Store purchases checked by the server: an order the store reports paid is sent with its
	/// purchase token, and the server's answer, which names the token again, is raised as
	/// PaymentVerificationSucceeded or PaymentVerificationFailed.
	/// </summary>
	public class Payment : ServerModule
	{
		public Payment(Server server) : base(server)
		{
		}

		public void NotifyOrderSucceded(string product_id, string token)
		{
			ExpandoObject data = new ExpandoObject();
			data["productID"] = product_id;
			data["token"] = token;
			mServer.Request("payment.verify", data);
		}

		protected override void OnResponse(ExpandoObject data)
		{
			if((string) data["type"] == "payment.verify")
			{
				bool ok = (string) data["errorCode"] == "ok";
				mServer.DispatchEvent(ok ? mServer.PaymentVerificationSucceeded : mServer.PaymentVerificationFailed, data);
			}
		}
	}
}
