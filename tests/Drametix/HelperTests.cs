/*
 * Tests small helper types: a registry of named values, Maybe and Result wrappers, and immutable
 * list types whose edits return new lists. Also tested are an activator that picks a constructor
 * from the argument types, and validation extensions that throw with a given message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drametix;
using Drametix.Collections;
using Drametix.Uncertainty;
using Drametix.Validations;
using Xunit;

namespace Tests.Drametix
{
    public class HelperTests
    {
        [Fact]
        public void ValueRegistry_ResolvesDerivedValues_AndNothingForUnknownNames()
        {
            var registry = new ValueRegistry<string>();
            registry.Update("base", "depth");
            // A derived entry names its source value and a function, so resolving it applies the
            // function to "depth".
            registry.Update("derived", "base", x => x + " corrected");

            Assert.Equal("depth corrected", registry.Resolve("derived"));
            Assert.Null(registry.Resolve("unknown"));
        }

        [Fact]
        public void Maybe_NullIsNothing_AndOrThrowOnNothingThrows()
        {
            // A null reference converts to a Maybe without a value.
            Assert.False(((string)null).ToMaybe().HasValue);
            Assert.Equal("x", "x".ToMaybe().Where(s => s.Length == 1).OrThrow());
            // No element is above 5, so FirstOrNothing is empty and OrThrow throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new[] { 1, 2 }.FirstOrNothing(x => x > 5).OrThrow());
            // Two elements make SingleOrNothing fail, and it throws the exception type given as
            // its second type argument.
            Assert.Throws<ArgumentException>(() => new[] { 1, 2 }.SingleOrNothing<int, ArgumentException>("two"));
        }

        [Fact]
        public void Result_ReturnsSuccess_OrThrowsItsError()
        {
            Assert.Equal(3, Result.Success(3).GetValueOrThrowError());
            // The thrown exception carries the error text unchanged as its message.
            var error = Assert.Throws<InvalidOperationException>(() => Result.Error<int>("bad record").GetValueOrThrowError());
            Assert.Equal("bad record", error.Message);
            Assert.Null(Result.Error<string>("bad").OrNull());
        }

        [Fact]
        public void ImmutableList_EditsReturnNewLists_AndMissingItemsThrow()
        {
            var list = ImmutableList.Create(1, 2, 3);
            Assert.Equal(new[] { 1, 9, 3 }, list.WithReplacementAt(1, 9));
            Assert.Equal(new[] { 1, 2, 3, 4 }, list.WithInsertion(3, 4));
            // The original list still reads 1, 2, 3 after both edits.
            Assert.Equal(new[] { 1, 2, 3 }, list);
            Assert.Throws<NotSupportedException>(() => ((IList<int>)list).Add(4));
            // The error surfaces while the result is enumerated, which ToList forces. Index 5 is
            // past the three items.
            var error = Assert.Throws<InvalidOperationException>(() => list.WithRemovedAt(5).ToList());
            Assert.Equal("Item at index 5 not found in collection", error.Message);
        }

        [Fact]
        public void ImmutableLinkedList_RemovesFirstMatch_KeepingOrder()
        {
            var list = ImmutableLinkedList.Create(1, 2, 3, 2);
            // Only the first 2 is removed, and the rest keep their order.
            Assert.Equal(new[] { 1, 3, 2 }, list.Remove(2));
            // Removing a value that is absent returns the same instance.
            Assert.Same(list, list.Remove(7));
        }

        [Fact]
        public void CachingActivator_PicksConstructorByArgumentType()
        {
            var fromString = (Exception)CachingActivator.CreateInstance(typeof(ArgumentException), "msg");
            Assert.Equal("msg", fromString.Message);
            // ArgumentException has no constructor taking an int, so no constructor matches and
            // creation fails.
            Assert.Throws<MissingMethodException>(() => CachingActivator.CreateInstance(typeof(ArgumentException), 5));
        }

        [Fact]
        public void Validations_ThrowWithTheGivenMessage()
        {
            1.MustBe(1, "equal");
            var error = Assert.Throws<InvalidOperationException>(() => new[] { 1 }.MustBeEmpty("not empty"));
            Assert.Equal("not empty", error.Message);
        }
    }
}
