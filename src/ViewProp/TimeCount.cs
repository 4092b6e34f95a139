/*
 * Holds per-half-hour counts for one day and the scaling values a WPF band chart binds to.
 * TimeCountSeries builds one TimeCount cell per interval and becomes the chart's data context and
 * items source. It changes counts through Increment, Clear and ClearAll. A cell's bar height is
 * its Count divided by the series Max, times CellHeight, so whenever Max changes the affected
 * cells raise change notifications again. Series with the same non-empty Group are given one
 * shared Max, found by scanning MainWindow.Model.ChartArray.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ViewProp
{
	public class TimeCount : INotifyPropertyChanged
	{
		double _Count;
		double _CellHeight;
		double _Width;

		public event PropertyChangedEventHandler PropertyChanged;

		TimeCountSeries TimeCountSeries { get; set; }
		public int XValue { get; set; }
		public string Label { get; set; }
		public double Count
		{
			get
			{
				return _Count;
			}
			set
			{
				_Count = value;
				PropertiesChanged();
			}
		}
		public string CountStr { get { return Count == 0 ? string.Empty : string.Format(" {0:N0}", Count); } }
		/// <summary>
		/// The Max getter never returns less than 1, so this cannot divide by zero; for example,
		/// Count 3 with Max 12 gives 0.25.
		/// </summary>
		public Double Percent { get { return (Double)Count / TimeCountSeries.Max; } }

		public double CellHeight
		{
			get { return _CellHeight;}
			set 
			{
				// The stored value is 2 less than the one assigned, so 56 is stored as 54.
				_CellHeight = value-2;
				OnPropertyChanged("Height");
			}
		}
		public double Height { get { return Percent * CellHeight; } }

		public double Width
		{
			get
			{
				// For the default width of 800 this gives (800-24-192)/48, about 12.17; a zero or
				// negative result falls back to 1.
				double c = _Width-24-192;
				c /= 48;
				if (c > 0) return c;
				else return 1;
			}
			set
			{
				_Width = value;
				OnPropertyChanged("Width");
			}
		}

		public TimeCount(TimeCountSeries series, int i)
		{
			TimeCountSeries = series;
			Width = 800;
			CellHeight = 56;
			// The hour is i/2 and the minute is 0 or 30, so index 19 gives "09:30".
			Label = string.Format("{0:D2}:{1:D2}", i / 2, i % 2 == 0 ? 0 : 30);
			XValue = i;
		}

		public void PropertiesChanged()
		{
			OnPropertyChanged("Height");
			OnPropertyChanged("Percent");
			OnPropertyChanged("Count");
			OnPropertyChanged("CountStr");
		}

		void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	public class TimeCountSeries : IEnumerable, INotifyPropertyChanged
	{
		double _Max;
		public event PropertyChangedEventHandler PropertyChanged;
		public static int SecondsPerInterval = 1800;
		/// <summary>
		/// Evaluates to 48, computed once when the type is initialized from SecondsPerInterval's
		/// starting value.
		/// </summary>
		public static int SeriesLength = 24*60*60/SecondsPerInterval;

		public DateTime FirstValidTime { get; set; }
		public DateTime Date { get; set; }
		public BandChart BandChart { get; set; }

		public double Max
		{
			get
			{
				// A floor of 1 keeps an empty or all-zero series from producing a zero divisor in
				// Percent.
				if (_Max < 1) return 1;
				else return _Max;
			}
			set
			{
				_Max = value;
				OnPropertyChanged("Max");
			}
		}

		string _Group;
		public string Group
		{
			get { return _Group; }
			set
			{
				// The old group's shared maximum is recomputed after this series has left it, then
				// this series' own maximum is updated.
				if (_Group != value)
				{
					var oldGroup = _Group;
					_Group = value;
					if (!string.IsNullOrEmpty(oldGroup)) UpdateGroupMax(oldGroup);
					UpdateMyMax();
				}
			}
		}

		ObservableCollection<TimeCount> _Series;
		public ObservableCollection<TimeCount> Series
		{
			get { return _Series; }
			set
			{
				_Series = value;
				OnPropertyChanged("Series");
			}
		}

		public TimeCountSeries(DateTime date, BandChart bandChart)
		{
			Series = new ObservableCollection<TimeCount>();
			FirstValidTime = date;
			Date = date.Date;
			BandChart = bandChart;
			Max = 1;
			for (int i = 0; i < SeriesLength; i++)
			{
				Series.Add(new TimeCount(this, i));
			}
			if (bandChart != null)
			{
				bandChart.DataContext = this;
				bandChart.ItemsSource = this;
			}
		}

		public void SetChartInfo(ChartInfo chartInfo)
		{
			if (BandChart != null)
			{
				BandChart.ChartInfo = chartInfo;
			}
		}

		public void Clear(DateTime time)
		{
			var seconds = (int)time.TimeOfDay.TotalSeconds;
			var bucket = seconds / SecondsPerInterval;
			Clear(bucket);
		}

		public void Clear(int bucket)
		{
			var t = Series[bucket];
			var oldCount = t.Count;
			t.Count = 0;
			// A rescan is needed only if the cleared count could have been the maximum.
			if (oldCount >= Max)
			{
				UpdateMyMax();
			}
		}

		void UpdateMyMax()
		{
			if (string.IsNullOrEmpty(Group))
			{
				Max = 0;
				foreach (var t in Series)
				{
					Max = Math.Max(Max, t.Count);
				}
				foreach (var s in Series)
				{
					s.PropertiesChanged();
				}
			}
			else
			{
				UpdateGroupMax(Group);
			}
		}

		private void UpdateGroupMax(string groupName)
		{
			// The first pass recomputes each member's own Max and keeps the largest; the second
			// pass writes that value to every member and refreshes its cells.
			double max = 0;
			var m = MainWindow.Model.ChartArray.GetLength(0);
			for (int i = 0; i < m; i++)
			{
				var dir = MainWindow.Model.ChartArray[i];
				var len2 = dir.GetLength(0);
				for (int j = 0; j < len2; j++)
				{
					var bandSeries = dir[j];
					if (bandSeries.Group == groupName)
					{
						bandSeries.Max = 0;
						foreach (var t in bandSeries.Series)
						{
							bandSeries.Max = Math.Max(bandSeries.Max, t.Count);
						}
						max = Math.Max(max, bandSeries.Max);
					}
				}
			}

			for (int i = 0; i < m; i++)
			{
				var dir = MainWindow.Model.ChartArray[i];
				var len2 = dir.GetLength(0);
				for (int j = 0; j < len2; j++)
				{
					var bandSeries = dir[j];
					if (bandSeries.Group == groupName)
					{
						bandSeries.Max = max;
						foreach (var t in bandSeries.Series)
						{
							t.PropertiesChanged();
						}
					}
				}
			}
		}

		public void ClearAll()
		{
			for (int i = 0; i < Series.Count; i++)
			{
				Clear(i);
			}
		}

		public int Increment(int seconds)
		{
			// The argument is seconds past midnight, so 5400 falls in bucket 3 (01:30); values of
			// 86400 or more index past the end.
			var bucket = seconds / SecondsPerInterval;
			var t = Series[bucket];
			// Max is raised before the count so the count never exceeds Max; for example, Count 4
			// with Max 4 sets Max to 5, then Count becomes 5. A grouped series writes the new Max
			// to every member of its group.
			if (t.Count + 1 > Max)
			{
				if (string.IsNullOrEmpty(Group))
				{
					Max = t.Count + 1;
					foreach (var s in Series)
					{
						s.PropertiesChanged();
					}
				}
				else
				{
					var m = MainWindow.Model.ChartArray.GetLength(0);
					for (int i = 0; i < m; i++)
					{
						var dir = MainWindow.Model.ChartArray[i];
						var len2 = dir.GetLength(0);
						for (int j = 0; j < len2; j++)
						{
							var bandSeries = dir[j];
							if (bandSeries.Group == Group)
							{
								bandSeries.Max = t.Count + 1;
								foreach (var s in bandSeries.Series)
								{
									s.PropertiesChanged();
								}
							}
						}
					}
				}
			}
			t.Count += 1;
			return bucket;
		}

		public void Resize(double width, double height)
		{
			foreach (var range in Series)
			{
				range.Width = width;
				range.CellHeight = height;
			}
			// CellHeight notifies only Height, so a second pass also refreshes Percent, Count and
			// CountStr for every cell.
			foreach (var range in Series)
			{
				range.PropertiesChanged();
			}
		}

		/// <summary>
		/// Enumerating the cells lets the series itself serve as the chart's ItemsSource.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return Series.GetEnumerator();
		}

		void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
