/*
 * Shows and hides contextual ribbon categories while tracking which page to return to. Showing a
 * category stores the page selected at that moment in the category's Tag. It also maps that page
 * to the category in _pageToCategoryMap and selects the category's first page through the
 * constructor's callback. Hiding a category hands its saved page on to a category that was shown
 * from one of its pages. If there is none and one of its own pages is selected, it reselects the
 * saved page instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using DevExpress.XtraBars.Ribbon;

using App.Dashboards;
using Commands;

namespace App.Grid.TimeEditors
{
    class RibbonCategoryBinding : ControlAdapter
    {
        private readonly Action<RibbonPage> _updatePage;
        private Dictionary<RibbonPage, RibbonPageCategory> _pageToCategoryMap = new Dictionary<RibbonPage, RibbonPageCategory>();

        public RibbonCategoryBinding(Action<RibbonPage> updatePage)
        {
            _updatePage = updatePage;
        }

        public override void Enable(object instance, bool value)
        {
            var category = (RibbonPageCategory)instance;
            // Enable drives the category's Visible property; a call that would not change it does
            // nothing.
            if (category.Visible != value)
            {
                if (TraceControl.GetTraceEnabled())
                {
                    Trace.WriteLine($"RIBBON: Updating category '{category.Text}' Visible to {value}");
                }
                RibbonPage selected = null;
                if (category.Ribbon != null)
                {
                    selected = category.Ribbon.SelectedPage;
                }
                category.Visible = value;
                if (TraceControl.GetTraceEnabled())
                {
                    Trace.WriteLine($"RIBBON: Updated category '{category.Text}' Visible to {value}");
                }
                // Without a ribbon or a selected page the visibility still changes, but no page is
                // remembered or restored.
                if (selected == null)
                {
                    if (TraceControl.GetTraceEnabled())
                    {
                        Trace.WriteLine("RIBBON: Selected page is null when updating category '" + category.Text + "', returning");
                    }
                    return;
                }
                if (value)
                {
                    category.Tag = selected;
                    _pageToCategoryMap[selected] = category;
                    if (category.Pages.Count > 0)
                    {
                        if (TraceControl.GetTraceEnabled())
                        {
                            Trace.WriteLine("RIBBON: When updating category '" + category.Text + "', setting SelectedPage to " + category.Pages[0].Text);
                        }

                        _updatePage(category.Pages[0]);
                        if (TraceControl.GetTraceEnabled())
                        {
                            Trace.WriteLine("RIBBON: When updating category '" + category.Text + "', set SelectedPage to " + category.Pages[0].Text);
                        }
                    }
                }
                else
                {
                    // Example: with Home selected, showing A maps Home to A and selects A1;
                    // showing B while A1 is selected maps A1 to B. Hiding A then finds A1, gives B
                    // A's saved Home and removes A1, so hiding B later returns to Home.
                    bool found = false;
                    foreach (RibbonPage page in category.Pages)
                    {
                        if (_pageToCategoryMap.ContainsKey(page))
                        {
                            _pageToCategoryMap[page].Tag = category.Tag;
                            _pageToCategoryMap.Remove(page);
                            found = true;
                            break;
                        }
                    }
                    if (!found && category.Pages.Contains(selected))
                    {
                        RibbonPage savedPage = category.Tag as RibbonPage;
                        // The saved page is restored only when its own category is still visible.
                        if ((savedPage != null) && savedPage.Category.Visible)
                        {
                            if (TraceControl.GetTraceEnabled())
                            {
                                Trace.WriteLine("RIBBON: When updating category '" + category.Text + "' to be turned off, setting SelectedPage to " + savedPage.Text);
                            }
                            _updatePage(savedPage);
                            if (TraceControl.GetTraceEnabled())
                            {
                                Trace.WriteLine("RIBBON: When updating category '" + category.Text + "' to be turned off, set SelectedPage to " + savedPage.Text);
                            }
                        }
                    }
                    // Entries still pointing at this category, such as the page it was shown from,
                    // are dropped along with its saved page.
                    foreach (RibbonPage key in _pageToCategoryMap.Where(kv => kv.Value == category).Select(kv => kv.Key).ToList())
                    {
                        _pageToCategoryMap.Remove(key);
                    }
                    category.Tag = null;
                }
            }
        }
    }
}
