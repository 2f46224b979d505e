/*
 * Carries the outcome of a successful session: id, message, timestamp and a JSON response stored
 * as a string-to-object dictionary. Instances come from a string-to-string map, whose response
 * entry is JSON text, or from one JSON document holding all four fields. Both paths parse with
 * JSON.Parse and fill the dictionary through AdjustUtils.WriteJsonResponseDictionary, and
 * GetJsonResponse turns it back into compact text.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class AdjustSessionSuccess
    {
        // Session success fields.
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public Dictionary<string, object> JsonResponse { get; set; }

        public AdjustSessionSuccess() { }

        public AdjustSessionSuccess(Dictionary<string, string> sessionSuccessDataMap)
        {
            // A null map returns early, leaving every property null as with the empty constructor.
            if (sessionSuccessDataMap == null) { return; }

            this.Adid = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyAdid);
            this.Message = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyMessage);
            this.Timestamp = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyTimestamp);
            // NOTE: jsonResponse instance variable is actually not a string, it is an actual dictionary!
            // See the BuildJsonResponseFromString method at the bottom of the file.
            JSONNode rootNode = JSON.Parse(AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyJsonResponse));
            // JsonResponse is created only when the parsed text gives an object node; otherwise it
            // stays null.
            if (rootNode != null && rootNode.AsObject != null)
            {
                this.JsonResponse = new Dictionary<string, object>();
                AdjustUtils.WriteJsonResponseDictionary(rootNode.AsObject, this.JsonResponse);
            }
        }

        public AdjustSessionSuccess(string jsonString)
        {
            JSONNode rootNode = JSON.Parse(jsonString);
            // A null parse result leaves all four properties null.
            if (rootNode == null) { return; }

            this.Adid = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyAdid);
            this.Message = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyMessage);
            this.Timestamp = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyTimestamp);

            // NOTE: jsonResponse instance variable is actually not a string, it is an actual dictionary!
            // See the dictionary constructor above.
            JSONNode jsonResponseNode = rootNode[AdjustUtils.KeyJsonResponse];
            // A null or non-object response node leaves JsonResponse null while Adid, Message and
            // Timestamp keep their parsed values.
            if (jsonResponseNode == null) { return; }
            if (jsonResponseNode.AsObject == null) { return; }
            this.JsonResponse = new Dictionary<string, object>();
            AdjustUtils.WriteJsonResponseDictionary(jsonResponseNode.AsObject, this.JsonResponse);
        }

        public void BuildJsonResponseFromString(string jsonResponseString)
        {
            JSONNode rootNode = JSON.Parse(jsonResponseString);
            if (rootNode == null) { return; }

            // Replaces any earlier JsonResponse with a new dictionary filled from the parsed root.
            this.JsonResponse = new Dictionary<string, object>();
            AdjustUtils.WriteJsonResponseDictionary(rootNode.AsObject, this.JsonResponse);
        }

        public string GetJsonResponse()
        {
            // Serializes JsonResponse back to compact JSON text through AdjustUtils.
            return AdjustUtils.GetJsonResponseCompact(this.JsonResponse);
        }
    }
}
