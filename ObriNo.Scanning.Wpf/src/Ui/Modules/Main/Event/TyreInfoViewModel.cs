/*
 * Describes one scanned item. Independent flags set by the caller combine into StatusCode, and
 * Status turns that code into text. A Type label is built from TyreType extension helpers.
 * Assigning History wraps it in a collection view that is grouped by each entry's Status and
 * sorted with account tyres first, then by event date, newest first. The four static strings are
 * the texts that Status returns.
 */
using ObriNo.Core.UI.Infrastructure;
using ObriNo.Scanning.Wpf.Extensions;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service.Contracts;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
	public class TyreInfoViewModel : NotifyObject
	{
		public static readonly string Registered = "Items registered for this event";
		public static readonly string NotRegistered = "Items from previous events";
		public static readonly string UnRegistered = "Unregistered items";
		public static readonly string NonAccountTyre = "Tyres used at other clubs";

		private IReadOnlyCollection<CompetitorTyreHistoryInfo> _history;
		private ListCollectionView _historyView;

		public string Barcode { get; set; }
		public string Type
		{
			get
			{
				var type = TyreType.ToTypeString();
				var location = TyreType.ToLocationString();

				// If both parts are non-blank, the result is "type - location"; if only the type
				// is present, it is the type alone; otherwise it is the location, which may be
				// blank.
				if (!string.IsNullOrWhiteSpace(location) && !string.IsNullOrWhiteSpace(type))
					return type + " - " + location;
				if (!string.IsNullOrWhiteSpace(type))
					return type;
				return location;
			}
		}
		public bool RegisteredForThisEvent { get; set; }
		public int NumberOfPreviousEvents { get; set; }
		public ItemType ItemType { get; set; }
		public TyreType TyreType { get; set; }
		public DateTime FirstRegistered { get; set; }
		public bool IsRestricted { get; set; }
		public bool IsUnregistered { get; set; }
		public DateTime UnregisterdDate { get; set; }
		public string FormattedUnregistsredDate
		{
			get
			{
				// Gives an empty string when the item is not unregistered, so the default date is
				// never displayed.
				if (!IsUnregistered)
					return String.Empty;
				return UnregisterdDate.ToString("dd/MM/yyyy");
			}
		}
		public bool IsAccountTyre { get; set; }
		public string Status
		{
			get
			{
				// Code 2, and any code not listed, falls through to NotRegistered.
				switch (StatusCode)
				{
					case 1:
						return Registered;
					case 3:
						return UnRegistered;
					case 5:
						return NonAccountTyre;
				}
				return NotRegistered;
			}
		}
		public int StatusCode
		{
			get
			{
				// Checks run in precedence order: not being an account tyre outweighs being
				// unregistered, which outweighs being registered. For example, an account tyre
				// that is both unregistered and registered yields 3.
				if (!IsAccountTyre)
					return 5;
				if (IsUnregistered)
					return 3;
				if (RegisteredForThisEvent)
					return 1;
				return 2;
			}
		}
		public string ItemTypeImage
		{
			get { return ItemType.Image(TyreType); }
		}
		public IReadOnlyCollection<CompetitorTyreHistoryInfo> History
		{
			get { return _history; }
			set
			{
				_history = value;
				// The cast assumes the collection's default view is a ListCollectionView. The
				// group and sort descriptions are added directly to that default view.
				HistoryView = (ListCollectionView)CollectionViewSource.GetDefaultView(_history);
				HistoryView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "Status" });
				HistoryView.SortDescriptions.Add(new System.ComponentModel.SortDescription { PropertyName = "IsAccountTyre", Direction = System.ComponentModel.ListSortDirection.Descending });
				HistoryView.SortDescriptions.Add(new System.ComponentModel.SortDescription { PropertyName = "EventDate", Direction = System.ComponentModel.ListSortDirection.Descending });
			}
		}
		public ListCollectionView HistoryView
		{
			get { return _historyView; }
			// The private setter means the view changes only through History, and Set raises
			// change notification for the binding.
			private set { Set(ref _historyView, value); }
		}
	}
}
