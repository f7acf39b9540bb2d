/*
 * Exercises JsonParse as a streaming reader: text arrives through JsonPush in arbitrary pieces,
 * and JsonPop returns each complete object gathered so far exactly once, in order. Every test uses
 * a distinct Item type argument so buffered text never carries over between tests. The Pop helper
 * reduces popped items to their a values, so assertions compare plain integer arrays.
 */
using System.Linq;
using Xunit;

namespace JsonParse.Tests
{
    /// <summary>
    /// JsonParse keeps its buffer in static fields per type argument, so each test pops
    /// Item of a type argument of its own.
    /// </summary>
    public class Item<TTag>
    {
        public int a;
        public string s;
    }

    public class JsonParseTests
    {
        private static int[] Pop<T>(JsonParse<Item<T>> parser)
        {
            // ToArray enumerates JsonPop at once, so each Pop call counts as exactly one pop.
            return parser.JsonPop().Select(item => item.a).ToArray();
        }

        [Fact]
        public void ObjectsPushedInPiecesArePoppedOnceInOrder()
        {
            var parser = new JsonParse<Item<byte>>();
            // The second piece stops mid-key, so only the first object is complete and the rest
            // must stay buffered for the next push.
            parser.JsonPush("{\"a\":1}{\"a\"");
            Assert.Equal(new[] { 1 }, Pop(parser));
            parser.JsonPush(":2,\"s\":\"b\"}{\"a\":3}");
            Assert.Equal(new[] { 2, 3 }, Pop(parser));
            Assert.Empty(Pop(parser));
        }

        [Fact]
        public void IncompleteObjectWaitsTenPopsForItsRestThenIsDropped()
        {
            var waits = new JsonParse<Item<short>>();
            var dropped = new JsonParse<Item<int>>();
            waits.JsonPush("{\"a\":1,");
            dropped.JsonPush("{\"a\":1,");
            // Both parsers get the same ten empty pops while their object is still open, so only
            // the text pushed afterwards tells them apart.
            for (var i = 0; i < 10; i++)
            {
                Assert.Empty(Pop(waits));
                Assert.Empty(Pop(dropped));
            }
            waits.JsonPush("\"s\":\"x\"}");
            // This starts a new object instead of finishing the open one, and the assertion below
            // expects only 2.
            dropped.JsonPush("{\"a\":2}");
            Assert.Equal(new[] { 1 }, Pop(waits));
            Assert.Equal(new[] { 2 }, Pop(dropped));
        }

        [Fact]
        public void TextBeforeAnObjectIsSkipped()
        {
            var parser = new JsonParse<Item<long>>();
            parser.JsonPush("junk{\"a\":1}");
            Assert.Equal(new[] { 1 }, Pop(parser));
        }

        [Fact]
        public void OffsetAfterAnObjectCountsBytesPastNestedObjectsLineBreaksAndNonAsciiText()
        {
            var nested = new JsonParse<Item<char>>();
            nested.JsonPush("{\"a\":1,\"o\":{}}");
            Assert.Equal(new[] { 1 }, Pop(nested));
            nested.JsonPush("{\"a\":2}");
            Assert.Equal(new[] { 2 }, Pop(nested));

            var nonAscii = new JsonParse<Item<float>>();
            // The position must move past the multi-byte characters and the nested object exactly,
            // or the next push would pop a stale or broken object.
            nonAscii.JsonPush("{\"a\":1,\"s\":\"中文中文😀\",\"o\":{\"a\":9}}");
            Assert.Equal(new[] { 1 }, Pop(nonAscii));
            nonAscii.JsonPush("{\"a\":2}");
            Assert.Equal(new[] { 2 }, Pop(nonAscii));

            var lines = new JsonParse<Item<double>>();
            lines.JsonPush("{\"a\":1}\r\n{\"a\":2}\n");
            Assert.Equal(new[] { 1, 2 }, Pop(lines));
            lines.JsonPush("{\"a\":3}\n");
            Assert.Equal(new[] { 3 }, Pop(lines));

            var noObject = new JsonParse<Item<decimal>>();
            noObject.JsonPush("xx");
            Assert.Empty(Pop(noObject));
            noObject.JsonPush("{\"a\":1}");
            Assert.Equal(new[] { 1 }, Pop(noObject));
            noObject.JsonPush("{\"a\":2}");
            Assert.Equal(new[] { 2 }, Pop(noObject));
        }
    }
}
