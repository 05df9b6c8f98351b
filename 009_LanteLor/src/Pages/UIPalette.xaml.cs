/*
 * Builds a page of labelled button groups, where each button creates a page and hands it to the
 * callback supplied at construction. WithSection adds a heading and a wrap panel of buttons, with
 * a separator before every section except the first, and stores the section's page factories under
 * the panel's name. It returns the palette so calls can be chained. A click looks up the factory
 * by the button's parent panel name and its tag, records the tag through UIPaletteUtilities, then
 * passes the newly built page to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using LanteLor.Exceptions;
using LanteLor.Pages.DesktopAuthenticator;
using ObmeLia.Utilities;

namespace LanteLor.Pages
{
    /// <summary>
    /// UI Palette
    /// 
    /// Used by the devs to interactively see and navigate to all possible devices/states in the UI.
    /// </summary>
    public partial class UIPalette : Page
    {
        /// <summary>
        /// Keyed first by section name with spaces removed, then by button label.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Func<Page>>> _pageBuilders;
        private readonly Action<Page> _flyoutNavigate;

        private readonly Thickness _elementMargin;

        public UIPalette(Action<Page> flyoutNavigate)
        {
            InitializeComponent();

            _pageBuilders = new Dictionary<string, Dictionary<string, Func<Page>>>();
            _flyoutNavigate = flyoutNavigate;

            _elementMargin = new Thickness(4);
        }

        /// <summary>
        /// Adds a section to the UIPalette containing 0 to many buttons that each lead to a specified
        /// page, optionally containing a description paragraph.
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="registeredPages"></param>
        /// <exception cref="DuplicateKeyException"></exception>
        /// <returns></returns>
        public UIPalette WithSection(string sectionName, params (string, Func<Page>)[] registeredPages)
        {
            // The panel name doubles as the lookup key, so "My Section" and "MySection" count as
            // duplicates.
            var buttonsOfTypeRegion =
                new WrapPanel {
                    Name = sectionName.Replace(" ", string.Empty),
                    Orientation = Orientation.Horizontal,
                    Margin = _elementMargin
                };

            // This check runs before anything is added, so a duplicate section leaves the palette
            // unchanged.
            if (_pageBuilders.ContainsKey(buttonsOfTypeRegion.Name)) throw new DuplicateKeyException();

            if (_pageBuilders.Any())
                PaletteSections.Children.Add(new Separator() { Margin = _elementMargin});

            // ToDictionary throws on repeated labels within one section, after the separator has
            // already been added.
            _pageBuilders.Add(
                buttonsOfTypeRegion.Name,
                registeredPages.ToDictionary(
                    kvp => kvp.Item1,
                    kvp => kvp.Item2));

            PaletteSections.Children.Add(new TextBlock {
                Text = sectionName,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = _elementMargin
            });

            foreach (var kvp in _pageBuilders[buttonsOfTypeRegion.Name])
            {
                // Tag holds the label so the click handler can find the factory again.
                var button = new Button { 
                    Content = kvp.Key, 
                    Tag = kvp.Key,
                    Margin = _elementMargin
                };

                button.Click += NavigateToLinkedPage;

                buttonsOfTypeRegion.Children.Add(button);
            }

            PaletteSections.Children.Add(buttonsOfTypeRegion);

            return this;
        }

        private void NavigateToLinkedPage(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            // The cast relies on each button being a direct child of its section's panel.
            var parentContainer = (WrapPanel)button.Parent;

            UIPaletteUtilities.SetUIPalettePage((string)button.Tag);

            // The factory runs on every click, so each click shows a freshly built page.
            _flyoutNavigate(_pageBuilders[parentContainer.Name][(string)button.Tag]());
        }
    }
}
