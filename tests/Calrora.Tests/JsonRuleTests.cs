/*
 * Checks the plug-in's JSON helpers. The writer runs under a culture with a decimal comma, and its
 * output is compared character by character and then parsed with System.Text.Json. The readers are
 * given a bare array, an array wrapped in an object, and empty, '{}' and truncated text. A header
 * dictionary is written and read back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using Calrora.Internal.Utility;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The plug-in's JSON writer, which builds every request body, and the array and dictionary
    /// forms it reads back.
    /// </summary>
    public class JsonRuleTests
    {
        [Fact]
        public void BodiesAreValidJsonWithSanitisedStringsAndCultureFreeNumbers()
        {
            // The current culture is saved here so the finally block can restore it, and the
            // Swedish culture does not reach code that runs after this test.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // Swedish writes a decimal comma and a minus sign that JSON does not know.
                CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
                var json = CalroraJsonUtility.ToJson(new Body
                {
                    text = "say \"hi\" \\ café\u0001",
                    share = 1.5f,
                    ratio = -0.25,
                    offset = -3,
                    flag = true,
                    counts = new[] { 1, -2 },
                    items = new[] { new Item { name = "a" }, new Item() },
                    empty = new Item()
                });

                // The expected text shows the writer's rules. Quotes and backslashes are escaped,
                // and é and the control character each become a space. Numbers use a dot and an
                // ASCII minus. The null field, the auto-property and the field holding an empty
                // object are left out, but an empty object inside an array is still written as {}.
                Assert.Equal("{\"text\":\"say \\\"hi\\\" \\\\ caf  \",\"share\":1.5,\"ratio\":-0.25,\"offset\":-3,\"flag\":true," +
                             "\"counts\":[1,-2],\"items\":[{\"name\":\"a\"},{}]}", json);
                using var parsed = JsonDocument.Parse(json);
                Assert.Equal("say \"hi\" \\ caf  ", parsed.RootElement.GetProperty("text").GetString());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ArraysAndDictionariesAreReadBackFromEveryForm()
        {
            Assert.Equal(new[] { "a", "b" }, Names(CalroraJsonUtility.FromJsonArray<Item>("[{\"name\":\"a\"},{\"name\":\"b\"}]")));
            Assert.Equal(new[] { "c" }, Names(CalroraJsonUtility.FromJsonArray<Item>("{\"units\":[{\"name\":\"c\"}]}")));
            Assert.Equal(new[] { 1, 2 }, CalroraJsonUtility.FromJsonArray<int>("  [1,2]"));
            Assert.Empty(CalroraJsonUtility.FromJsonArray<Item>("{}"));
            // Empty and truncated input give null rather than throwing, while {} gives an empty
            // array.
            Assert.Null(CalroraJsonUtility.FromJsonArray<Item>(""));
            Assert.Null(CalroraJsonUtility.FromJsonArray<Item>("[{\"name\":"));

            var headers = new Dictionary<string, string> { ["x-session-id"] = "sess-1", ["x-trace"] = "é" };
            Assert.Equal(headers, CalroraJsonUtility.GetDictionaryFromJson(CalroraJsonUtility.DictionaryToJson(headers)));
            // The JSON round trip keeps é, but DictionaryToStringArray joins key and value with a
            // colon and no space, and turns é into a space.
            Assert.Equal(new[] { "x-session-id:sess-1", "x-trace: " }, CalroraJsonUtility.DictionaryToStringArray(headers));
        }

        private static IEnumerable<string> Names(Item[] items) => Array.ConvertAll(items, item => item.name);

        [Serializable]
        public class Item
        {
            public string name;
        }

        private class Body
        {
            public string text;
            public float share;
            public double ratio;
            public int offset;
            public bool flag;
            public string missing = null;
            public int[] counts;
            public Item[] items;
            public Item empty;
            public string Property { get; set; }
        }
    }
}
