/*
 * Unit tests for parts that need no running engine: event IDs built from the EventDefinitions
 * enums, triggering events that nobody listens to, the reversible text hiding in Security, and
 * JSON persistence of ListCacheContent. Each test builds its own inputs, so the tests share no
 * state and can run in any order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Web;
using Xunit;

namespace Viewer.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// This enum has the attribute but lives outside EventDefinitions. The first test uses it
        /// to show that the attribute alone does not make an enum value a valid event.
        /// </summary>
        [EventDefinition]
        public enum OutsideEvents { Something }

        /// <summary>
        /// Public fields are used so that Newtonsoft serializes them, which lets the nested-object
        /// round trip compare Title and Count.
        /// </summary>
        public class Sample
        {
            public string Title;
            public int Count;
        }

        [Fact]
        public void EventIdsAreCategoryDotNameOnlyForEventDefinitions()
        {
            Assert.Equal("ARScreenEvents.ResetARScene", EventDefinitions.ARScreenEvents.ResetARScene.GetEventID());
            Assert.Equal("LoginEvents", EventDefinitions.LoginEvents.LoginStateChanged.GetEventCategory());
            Assert.Equal("LoginStateChanged", EventDefinitions.LoginEvents.LoginStateChanged.GetEventName());
            // GetEventID must agree with the shared builder, so an ID built from a category and a
            // name matches the one taken from the enum value.
            Assert.Equal(EventUtility.CreateEventID("AppStatus", "OnDeeplink"), EventDefinitions.AppStatus.OnDeeplink.GetEventID());
            Assert.NotEqual(EventDefinitions.QRScanningEvents.QRScanSuccess.GetEventID(),
                EventDefinitions.QRScanningEvents.QRScanningSetActive.GetEventID());

            // Template enums, foreign enums with the attribute and plain ints are all rejected
            // with ArgumentException, so only enums inside EventDefinitions yield IDs.
            Assert.Throws<ArgumentException>(() => EventDefinitionsTemplate.UIEvents.OnButtonPressed.GetEventID());
            Assert.Throws<ArgumentException>(() => OutsideEvents.Something.GetEventID());
            Assert.Throws<ArgumentException>(() => 5.GetEventID());
        }

        [Fact]
        public void NullValuesOfEventsWithoutListenersOnlyWarn()
        {
            // There is no assertion here. The test passes as long as neither the string overload
            // nor the string[] overload throws on a null value when no listener is registered.
            EventManager.TriggerEvent("Nobody.Listens", (string)null);
            EventManager.TriggerEvent("Nobody.Listens", (string[])null);
        }

        [Fact]
        public void SecurityObfuscationRoundTrips()
        {
            // The fixed expected output pins the exact encoding, not just the fact that the text
            // comes back.
            Assert.Equal("YWI=", Security.ObfuscateText("ab"));
            foreach (var text in new[] { "", "eyJhbGciOi.token-value_123", "Grüße, 東京 ✓ \n\"quoted\"" })
            {
                string hidden = Security.ObfuscateText(text);
                // An empty input is contained in every string, so the not-contained check is
                // skipped for it.
                if (text.Length > 0) Assert.DoesNotContain(text, hidden);
                Assert.Equal(text, Security.DeobfuscateText(hidden));
            }
            Assert.Throws<FormatException>(() => Security.DeobfuscateText("not base64!"));
        }

        [Fact]
        public void ListCacheContentRoundTripsThroughJson()
        {
            const string link = "https://api.example/rexReferences/42";
            var entries = new List<ListCacheContent<string>> { new ListCacheContent<string>("Tag 42", link) };
            string json = JsonConvert.SerializeObject(entries);
            // The serialized form must contain neither the name nor the link as readable text, yet
            // reading it back must restore both.
            Assert.DoesNotContain(link, json);
            Assert.DoesNotContain("Tag 42", json);
            var read = JsonConvert.DeserializeObject<List<ListCacheContent<string>>>(json)[0];
            Assert.Equal("Tag 42", read.Name);
            Assert.Equal(link, read.Content);
            Assert.Equal(link, read.StringContent);

            var sample = new ListCacheContent<Sample>("sample", new Sample { Title = "Bridge", Count = 3 });
            var back = JsonConvert.DeserializeObject<ListCacheContent<Sample>>(JsonConvert.SerializeObject(sample));
            Assert.Equal("sample", back.Name);
            Assert.Equal("Bridge", back.Content.Title);
            Assert.Equal(3, back.Content.Count);
            // For non-string content, StringContent holds the content's JSON. For string content
            // it is the string itself.
            Assert.Equal(JsonConvert.SerializeObject(sample.Content), back.StringContent);
        }
    }
}
