using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Observables;
using Alvotor.Utilities.Streams;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void EnumsParseWithADefault()
        {
            Assert.Equal(DayOfWeek.Friday, " friday ".TryParse(DayOfWeek.Monday));
            Assert.Equal(DayOfWeek.Monday, "friday".TryParse(DayOfWeek.Monday, false));
            Assert.Equal(DayOfWeek.Monday, "someday".TryParse(DayOfWeek.Monday));
            Assert.Equal(DayOfWeek.Monday, ((string)null).TryParse(DayOfWeek.Monday));
            Assert.Equal(7, EnumExtensions.GetValues<DayOfWeek>().Count());
        }

        [Fact]
        public void ListsJoinWithALimit()
        {
            var list = new List<string> { "a", "b", "c" };
            Assert.Equal("a, b, c", list.ToString_SeparatedBy(", "));
            Assert.Equal("a, b, ...", list.ToString_SeparatedBy(", ", 2));
            Assert.Equal("a, b", list.ToString_SeparatedBy(", ", 2, false));
            Assert.Equal("a, b, c", list.ToString_SeparatedBy(", ", 3, false));
        }

        [Fact]
        public void ShuffleKeepsEveryElement()
        {
            var list = Enumerable.Range(0, 100).ToList();
            list.Shuffle();
            Assert.Equal(Enumerable.Range(0, 100), list.OrderBy(i => i));
        }

        [Fact]
        public void SequencesAreSearched()
        {
            var words = new[] { "Alien", "Aliens" };
            Assert.True(words.ContainsAny(new[] { "x", "Aliens" }));
            Assert.False(words.ContainsAny(new string[0]));
            Assert.True(words.ContainsAny(new[] { "ALIEN" }, StringComparer.OrdinalIgnoreCase));
            Assert.True(words.ContainsAll(new[] { "Aliens", "Alien" }));
            Assert.False(words.ContainsAll(new[] { "Alien", "x" }));
            Assert.True(words.ContainsAll(new string[0]));
            Assert.True(words.ContainsString("aliens", StringComparison.OrdinalIgnoreCase));
            Assert.False(words.ContainsString("aliens", StringComparison.Ordinal));
            Assert.True(3.EqualsAny(new[] { 1, 3 }));
            Assert.False(3.EqualsAny(new[] { 1, 2 }));
        }

        [Fact]
        public void DivisionByZeroGivesTheDefault()
        {
            Assert.Equal(-1, 5.SafeDivide(0, -1));
            Assert.Equal(2, 5.SafeDivide(2));
            Assert.Equal(0UL, 5UL.SafeDivide(0UL));
            Assert.Equal(2.5, 5.0.SafeDivide(2.0));
            Assert.Equal(9m, 5m.SafeDivide(0m, 9m));
        }

        [Fact]
        public void StreamsAreCopiedFromTheirPosition()
        {
            var bytes = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();

            var source = new MemoryStream(bytes) { Position = 100 };
            var target = new MemoryStream();
            StreamExtensions.CopyTo((Stream)source, (Stream)target);
            Assert.Equal(bytes.Skip(100), target.ToArray());

            source.Position = 200;
            target = new MemoryStream();
            StreamExtensions.CopyTo(source, (Stream)target);
            Assert.Equal(bytes.Skip(200), target.ToArray());

            source.Position = 300;
            target = new MemoryStream();
            target.Write(new byte[] { 9 }, 0, 1);
            StreamExtensions.CopyTo((Stream)source, target);
            Assert.Equal(new byte[] { 9 }.Concat(bytes.Skip(300)), target.ToArray());
        }

        [Fact]
        public void BlackHoleSwallowsWritesAndReadsNothing()
        {
            var stream = new BlackHoleStream();
            stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            Assert.Equal(0, stream.Length);
            Assert.Equal(0, stream.Read(new byte[3], 0, 3));
            Assert.Empty(new StreamReader(stream).ReadToEnd());
        }

        [Fact]
        public void ObservableCollectionRaisesRequestedEvents()
        {
            var collection = new ObservableCollectionEx<int>();
            var actions = new List<NotifyCollectionChangedAction>();
            string property = null;
            collection.CollectionChanged += (sender, e) => actions.Add(e.Action);
            ((INotifyPropertyChanged)collection).PropertyChanged += (sender, e) => property = e.PropertyName;

            collection.TriggerReset();
            collection.TriggerCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, 5, 0));
            collection.TriggerPropertyChanged(new PropertyChangedEventArgs("Name"));

            Assert.Equal(new[] { "Reset", "Add" }, actions.Select(a => a.ToString()));
            Assert.Equal("Name", property);
        }

        [Theory]
        [InlineData("1.2", "1.3", true)]
        [InlineData("1.3", "1.2", false)]
        [InlineData("1.2", "1.2.7", false)]
        [InlineData("", "1.0", true)]
        [InlineData("1.0", "", false)]
        [InlineData("1.x.3", "1.1", true)]
        public void NewVersionsAreRecognised(string current, string test, bool isNew)
        {
            Assert.Equal(isNew, SoftwareVersionTool.IsNew(current, test));
        }

        [Theory]
        [InlineData("2.0", SoftwareVersionTool.VersionComparison.GreaterThan, "1.9", true)]
        [InlineData("1.9", SoftwareVersionTool.VersionComparison.GreaterThan, "2.0", false)]
        [InlineData("1.2", SoftwareVersionTool.VersionComparison.GreaterThanOrEqual, "1.2", true)]
        [InlineData("1.2", SoftwareVersionTool.VersionComparison.Equal, "1.2.5", true)]
        [InlineData("1.2", SoftwareVersionTool.VersionComparison.NotEqual, "1.3", true)]
        [InlineData("1.2", SoftwareVersionTool.VersionComparison.LessThan, "1.2", false)]
        [InlineData("1.2", SoftwareVersionTool.VersionComparison.LessThanOrEqual, "1.10", true)]
        [InlineData("", SoftwareVersionTool.VersionComparison.NotEqual, "1.0", false)]
        [InlineData("1.0", SoftwareVersionTool.VersionComparison.Equal, "", false)]
        public void VersionsAreCompared(string a, SoftwareVersionTool.VersionComparison comparison, string b, bool result)
        {
            Assert.Equal(result, SoftwareVersionTool.Compare(a, comparison, b));
        }
    }
}
