/*
 * Drives LocationDropDown on its own STA thread and seeds the Recent store under a unique key. It
 * raises Loaded and Unloaded by hand, then checks that the list is built from the stored folders
 * and that pinning an entry saves it as the new default.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using Alvetro.Utils;
using SelroNor.WPF.Controls;
using Xunit;

namespace Tests.SelroNorWPFControls
{
    /// <summary>
    /// A WPF test: skipped where WPF does not exist (Mono has no PresentationFramework, and every
    /// type of this part, LocationItem included, needs it to load).
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            // Mono is recognised by its Mono.Runtime type; setting Skip makes xUnit report the
            // test as skipped instead of running it.
            if (Type.GetType("Mono.Runtime") != null) Skip = "WPF does not run under Mono";
        }
    }

    public class LocationDropDownTests
    {
        /// <summary>
        /// WPF elements need an STA thread, so the test runs on one. A failure there is captured
        /// and rethrown on the test thread with its original stack, so it fails the test rather
        /// than being lost on the worker thread.
        /// </summary>
        static void RunSta(Action test)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try { test(); }
                catch (Exception e) { failure = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        [WpfFact]
        public void LoadListsTheRecentFoldersAndUnloadSavesThePinnedOne()
        {
            RunSta(() =>
            {
                // A fresh GUID keeps this run's entries apart from those of any earlier run in the
                // Recent store.
                string key = "Tests020-" + Guid.NewGuid().ToString("N");
                Recent.setString(key, @"C:\A|C:\B");
                Recent.setString(key + "-default", @"C:\B");
                var dropDown = new LocationDropDown { RecentKey = key, DefaultLocation = @"C:\Docs" };

                // The control is never shown, so Loaded is raised directly to make it read the
                // stored list.
                dropDown.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));

                // The default location goes below the first entry; the null entry is the "Browse..." row.
                Assert.Equal(new[] { @"C:\A", @"C:\Docs", @"C:\B", null }, dropDown.Locations.Select(l => l?.FullPath));
                Assert.Equal(@"C:\B", dropDown.SelectedPath);

                dropDown.PinnedCommand.Execute(dropDown.Locations[0]);
                Assert.Equal(new[] { true, false, false }, dropDown.Locations.Take(3).Select(l => l.IsDefault));

                // Unloaded writes the pinned entry back under the -default key, replacing C:\B
                // with C:\A.
                dropDown.RaiseEvent(new RoutedEventArgs(FrameworkElement.UnloadedEvent));
                Assert.Equal(@"C:\A", Recent.getString(key + "-default", null));
            });
        }
    }
}
