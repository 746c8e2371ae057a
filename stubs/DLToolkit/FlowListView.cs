// Stand-in for DLToolkit.Forms.Controls.FlowListView (the DLToolkit FlowListView package, not
// served here): a ListView that lays its items out in rows of columns. The members are the ones
// the app's pages use.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    /// <summary>
    /// A ListView whose rows each hold up to as many <see cref="FlowItemsSource"/> items as fit
    /// the list's width, <see cref="FlowColumnMinWidth"/> each (one column while the list has no
    /// width). Each item gets its own view from <see cref="FlowColumnTemplate"/>, with the item as
    /// its BindingContext. The rows follow the source's changes when it is an
    /// INotifyCollectionChanged.
    /// </summary>
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((FlowListView)bindable).onFlowItemsSourceChanged((IList)oldValue, (IList)newValue));

        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((FlowListView)bindable).rebuildRows(true));

        public static readonly BindableProperty FlowColumnMinWidthProperty = BindableProperty.Create(nameof(FlowColumnMinWidth), typeof(double), typeof(FlowListView), 50d,
            propertyChanged: (bindable, oldValue, newValue) => ((FlowListView)bindable).rebuildRows(false));

        public static readonly BindableProperty FlowColumnExpandProperty = BindableProperty.Create(nameof(FlowColumnExpand), typeof(FlowColumnExpand), typeof(FlowListView), FlowColumnExpand.None,
            propertyChanged: (bindable, oldValue, newValue) => ((FlowListView)bindable).rebuildRows(true));

        public static readonly BindableProperty FlowItemAppearingCommandProperty = BindableProperty.Create(nameof(FlowItemAppearingCommand), typeof(ICommand), typeof(FlowListView), null);

        private readonly ObservableCollection<List<object>> rows = new ObservableCollection<List<object>>();
        private int columnCount = 1;

        /// <summary>
        /// Nothing to set up; the app calls it at start so the control is linked in.
        /// </summary>
        public static void Init()
        {
        }

        public FlowListView() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public FlowListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
            ItemsSource = rows;
            ItemAppearing += onRowAppearing;
            SizeChanged += (sender, e) => rebuildRows(false);
        }

        /// <summary>
        /// The items to lay out, one per column.
        /// </summary>
        public IList FlowItemsSource
        {
            get { return (IList)GetValue(FlowItemsSourceProperty); }
            set { SetValue(FlowItemsSourceProperty, value); }
        }

        /// <summary>
        /// Makes the view of one item (one column of a row).
        /// </summary>
        public DataTemplate FlowColumnTemplate
        {
            get { return (DataTemplate)GetValue(FlowColumnTemplateProperty); }
            set { SetValue(FlowColumnTemplateProperty, value); }
        }

        /// <summary>
        /// The narrowest a column may be; the list's width decides how many columns fit.
        /// </summary>
        public double FlowColumnMinWidth
        {
            get { return (double)GetValue(FlowColumnMinWidthProperty); }
            set { SetValue(FlowColumnMinWidthProperty, value); }
        }

        /// <summary>
        /// How the items of a row that is not full share its width.
        /// </summary>
        public FlowColumnExpand FlowColumnExpand
        {
            get { return (FlowColumnExpand)GetValue(FlowColumnExpandProperty); }
            set { SetValue(FlowColumnExpandProperty, value); }
        }

        /// <summary>
        /// Lays a row out in an AbsoluteLayout; every caller sets it, and rows are always laid out
        /// so here.
        /// </summary>
        public bool FlowUseAbsoluteLayoutInternally { get; set; }

        /// <summary>
        /// Run with each item of a row when the row appears.
        /// </summary>
        public ICommand FlowItemAppearingCommand
        {
            get { return (ICommand)GetValue(FlowItemAppearingCommandProperty); }
            set { SetValue(FlowItemAppearingCommandProperty, value); }
        }

        /// <summary>
        /// Scrolls to the row that holds <paramref name="item"/>. Does nothing when no row holds it.
        /// </summary>
        public void FlowScrollTo(object item, ScrollToPosition position, bool animated)
        {
            var row = rows.FirstOrDefault(r => r.Contains(item));
            if (row != null)
            {
                ScrollTo(row, position, animated);
            }
        }

        private void onFlowItemsSourceChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= onFlowItemsCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += onFlowItemsCollectionChanged;
            }
            rebuildRows(false);
        }

        private void onFlowItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            rebuildRows(false);
        }

        private void onRowAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var command = FlowItemAppearingCommand;
            if (command == null || !(e.Item is List<object> row))
            {
                return;
            }

            foreach (var item in row.ToList())
            {
                if (command.CanExecute(item))
                {
                    command.Execute(item);
                }
            }
        }

        /// <summary>
        /// Groups the source into rows again. Rows whose items did not change are kept (with their
        /// cells), so adding items at either end only adds rows there. With
        /// <paramref name="relayout"/>, or when the number of columns changed, every row is made
        /// anew.
        /// </summary>
        private void rebuildRows(bool relayout)
        {
            int columns = Width > 0 && FlowColumnMinWidth > 0 ? System.Math.Max(1, (int)(Width / FlowColumnMinWidth)) : 1;
            if (columns != columnCount)
            {
                columnCount = columns;
                relayout = true;
            }

            var items = FlowItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var newRows = new List<List<object>>();
            for (int i = 0; i < items.Count; i += columnCount)
            {
                newRows.Add(items.Skip(i).Take(columnCount).ToList());
            }

            if (relayout)
            {
                rows.Clear();
            }

            int same = 0;
            while (same < rows.Count && same < newRows.Count && rows[same].SequenceEqual(newRows[same]))
            {
                same++;
            }
            int sameAtEnd = 0;
            while (sameAtEnd < rows.Count - same && sameAtEnd < newRows.Count - same
                && rows[rows.Count - 1 - sameAtEnd].SequenceEqual(newRows[newRows.Count - 1 - sameAtEnd]))
            {
                sameAtEnd++;
            }

            for (int i = rows.Count - sameAtEnd - 1; i >= same; i--)
            {
                rows.RemoveAt(i);
            }
            for (int i = same; i < newRows.Count - sameAtEnd; i++)
            {
                rows.Insert(i, newRows[i]);
            }
        }

        /// <summary>
        /// Lays one row out in an AbsoluteLayout: each item's view from the column template, side by
        /// side. A row that is not full keeps the full row's column widths, unless FlowColumnExpand
        /// is Proportional, which shares the width among its items.
        /// </summary>
        internal View CreateRowView(List<object> row)
        {
            int columns = FlowColumnExpand == FlowColumnExpand.Proportional ? row.Count : columnCount;
            var views = row.Select(item =>
            {
                var view = (View)FlowColumnTemplate.CreateContent();
                view.BindingContext = item;
                return view;
            }).ToList();

            var layout = new AbsoluteLayout();
            for (int i = 0; i < views.Count; i++)
            {
                // A proportional X places the child at (row width - child width) * X, so
                // column i of n sits at i / (n - 1).
                AbsoluteLayout.SetLayoutFlags(views[i], AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
                AbsoluteLayout.SetLayoutBounds(views[i], new Rectangle(columns > 1 ? (double)i / (columns - 1) : 0, 0, 1d / columns, AbsoluteLayout.AutoSize));
                layout.Children.Add(views[i]);
            }
            return layout;
        }
    }

    /// <summary>
    /// The cell of one row; its BindingContext is the row's list of items.
    /// </summary>
    internal class FlowRowCell : ViewCell
    {
        private readonly FlowListView flowListView;

        public FlowRowCell(FlowListView flowListView)
        {
            this.flowListView = flowListView;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is List<object> row)
            {
                View = flowListView.CreateRowView(row);
            }
        }
    }
}
