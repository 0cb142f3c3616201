/*
 * Tests the range methods of ObservableCollectionAdv. Each range change must raise a single Reset
 * notification instead of one event per item, and a range change made from inside a change handler
 * must be refused.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using PelreRex.Controls;
using Xunit;

namespace Program.Tests.UICore
{
    public class ObservableCollectionAdvTests
    {
        /// <summary>
        /// The collection initializer runs before the constructor attaches the handlers, so the
        /// three starting items leave _changes and _properties empty.
        /// </summary>
        private readonly ObservableCollectionAdv<int> _rows = new ObservableCollectionAdv<int> { 1, 2, 3 };
        private readonly List<NotifyCollectionChangedAction> _changes = new List<NotifyCollectionChangedAction>();
        private readonly List<string> _properties = new List<string>();

        public ObservableCollectionAdvTests()
        {
            _rows.CollectionChanged += (sender, e) => _changes.Add(e.Action);
            ((INotifyPropertyChanged)_rows).PropertyChanged += (sender, e) => _properties.Add(e.PropertyName);
        }

        [Fact]
        public void InsertRangeInsertsInOrderWithOneReset()
        {
            _rows.InsertRange(1, new[] { 7, 8 });

            Assert.Equal(new[] { 1, 7, 8, 2, 3 }, _rows);
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(_changes));
            // The property notifications come in this order: Count first, then the indexer name
            // "Item[]".
            Assert.Equal(new[] { "Count", "Item[]" }, _properties);
        }

        [Fact]
        public void RemoveRangeRemovesTheSpanWithOneReset()
        {
            // Removing two items from index 0 takes out 1 and 2, leaving only 3.
            _rows.RemoveRange(0, 2);

            Assert.Equal(new[] { 3 }, _rows);
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(_changes));
        }

        [Fact]
        public void ARangeChangeInsideAChangeHandlerThrowsWhileOthersListen()
        {
            // Together with the constructor's handler, two handlers now listen. This handler's
            // InsertRange call, made while RemoveRange is raising its event, must throw
            // InvalidOperationException.
            _rows.CollectionChanged += (sender, e) => _rows.InsertRange(0, new[] { 0 });

            Assert.Throws<InvalidOperationException>(() => _rows.RemoveRange(0, 1));
        }
    }
}
