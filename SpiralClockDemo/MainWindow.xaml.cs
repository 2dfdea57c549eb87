/*
 * Builds a collection of five timestamped events and hands it to the spiralClock control once the
 * window has loaded. Each Event raises PropertyChanged when its When value is set, so a view bound
 * to it can refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace SpiralClockDemo
{
    public partial class MainWindow : Window
    {
        ObservableCollection<Event> events;

        public MainWindow()
        {
            InitializeComponent();

            // ObservableCollection notifies a bound control of later additions and removals, so
            // events added after binding would also show up.
            events = new ObservableCollection<Event>();
            events.Add(new Event(new DateTime(2011, 10, 10, 23, 45, 1, DateTimeKind.Local)));
            events.Add(new Event(new DateTime(2011, 10, 10, 12, 0, 1, DateTimeKind.Local)));
            events.Add(new Event(new DateTime(2011, 10, 10, 15, 1, 1, DateTimeKind.Local)));
            events.Add(new Event(new DateTime(2011, 10, 10, 16, 15, 1, DateTimeKind.Local)));
            events.Add(new Event(new DateTime(2011, 10, 10, 18, 27, 1, DateTimeKind.Local)));

            Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            spiralClock.ItemsSource = events;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }

    class Event : INotifyPropertyChanged
    {
        public Event(DateTime when)
        {
            this.When = when;
        }

        DateTime when;
        /// <summary>
        /// Fires on every assignment, even when the value is unchanged. The constructor sets When
        /// before any handler can subscribe, so nothing is raised then.
        /// </summary>
        public DateTime When { get { return when; } set { when = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("When")); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
