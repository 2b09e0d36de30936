/*
 * Declares the push-notification operations that each platform back end provides: log levels,
 * registration, tags, subscription, posting, email sync and a location prompt.
 */
using System.Collections.Generic;

//TO BE IMPLEMENTED BY ALL PLATFORMS
public interface OneSignalPlatform
{
    void SetLogLevel(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel);

    void RegisterForPushNotifications();
    void SendTag(string tagName, string tagValue);
    void SendTags(IDictionary<string, string> tags);
    /// <summary>
    /// Returns nothing, so any tags it fetches are not handed back through this call.
    /// </summary>
    void GetTags();
    void DeleteTag(string key);
    void DeleteTags(IList<string> keys);
    void IdsAvailable();
    void SetSubscription(bool enable);

    void PostNotification(Dictionary<string, object> data);
    void SyncHashedEmail(string email);

    void PromptLocation();
}
