/*
 * Answers a command that lists the controls of the application's current window as nested
 * dictionaries. It picks a target window and reads optional "type", "name" and "dockedWindow" text
 * parameters. These become regex patterns on a ControlFilter and, optionally, one chosen
 * ParentDockWindow whose subtree replaces the whole-window search. It then walks the visual
 * descendants once per control kind, adding a list of entries with name, id and integer bounds
 * under a key named after that kind, plus a running "total". Failures come back as a dictionary
 * holding only an "error" key, or an error and a stack trace.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using LSS.GUI;
using FenbeRa;
using FenbeRa.GUIUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public static partial class McpCommands
{
    // MCP Command: Get Controls - Lists all controls in the assigned target window
    private static Dictionary<string, object> GetControls(Dictionary<string, object> parameters)
    {
        // The host instance supplies the context that records which windows are open.
        var app = ApplicationHost.GetInstance();
        // Holds one entry per control kind, keyed by the kind's name, plus "total". It reaches the
        // caller only when the scan finishes without throwing.
        var resultGC = new Dictionary<string, object>();

        // The most recently opened window wins, and the main window is the fallback when no last
        // window is recorded.
        var targetWindow = app.Context.LastOpenedWindow ?? app.Context.MainOpenedWindow;

        if (targetWindow == null)
        {
            // With no window there is nothing to scan, so the caller gets a dictionary with only
            // an error message.
            return new Dictionary<string, object> { ["error"] = "No window found" };
        }

        // One counter is shared by all the kinds below in the order they are scanned. It feeds
        // "total" and the numeric suffix of fallback ids, so an unnamed control's id depends on
        // how many entries came before it. For example, after three buttons, an unnamed toggle
        // button gets the id ToggleButton_3.
        int foundCount = 0;

        // Apply filters if provided
        string? typeFilter = null;
        string? nameFilter = null;
        string? dockedWindowFilter = null;

        // A null dictionary or missing keys leave all three filters null, and a key whose value is
        // null also stays null through the conditional call.
        if (parameters != null)
        {
            if (parameters.ContainsKey("type"))
                typeFilter = parameters["type"]?.ToString();
            if (parameters.ContainsKey("name"))
                nameFilter = parameters["name"]?.ToString();
            if (parameters.ContainsKey("dockedWindow"))
                dockedWindowFilter = parameters["dockedWindow"]?.ToString();
        }

        // Both patterns are set explicitly, so an empty or missing parameter leaves each of them
        // null.
        var filter = new ControlFilter();

        filter.IncludePattern = null;
        if (!string.IsNullOrEmpty(typeFilter))
        {
            // The "type" text is compiled as a case-insensitive regex, so dots, brackets and
            // similar characters keep their regex meaning. An invalid pattern throws here, before
            // the try block, so the exception reaches the caller instead of becoming an "error"
            // entry.
            filter.IncludePattern = new Regex(typeFilter, RegexOptions.IgnoreCase);
        }

        filter.ExcludePattern = null;
        if (!string.IsNullOrEmpty(nameFilter))
        {
            // The "name" text is compiled the same way, but it goes into ExcludePattern, and the
            // same throw-before-try rule applies to it.
            filter.ExcludePattern = new Regex(nameFilter, RegexOptions.IgnoreCase);
        }

        // This one flag decides three things: the scope of the scan, which filter method each kind
        // uses, and whether the docked window is reported as a single entry or a list.
        bool hasDockedWindowFilter = !string.IsNullOrEmpty(dockedWindowFilter);
        Visual? dockedWindow = null; // a ParentDockWindow, held as the Visual the positions are taken against

        if (hasDockedWindowFilter)
        {
            // The search runs over the whole target window, and the first match in descendant
            // order wins.
            var allDockedWindows = targetWindow.GetVisualDescendants().OfType<ParentDockWindow>().ToList();
            foreach (var dw in allDockedWindows)
            {
                // A window matches on its instance name or its class name, ignoring case. A null
                // name compares as an empty string, so a nameless window can only match by class
                // name. For example, "parentdockwindow" selects the first ParentDockWindow found.
                if ((dw.Name ?? "").Equals(dockedWindowFilter, StringComparison.OrdinalIgnoreCase) ||
                    (dw.GetType().Name ?? "").Equals(dockedWindowFilter, StringComparison.OrdinalIgnoreCase))
                {
                    dockedWindow = dw;
                    break;
                }
            }

            if (dockedWindow == null)
            {
                // An unmatched name ends the command before any control is scanned, so no partial
                // listing is returned.
                return new Dictionary<string, object> { ["error"] = $"Docked window '{dockedWindowFilter}' not found" };
            }
        }

        // Get all visual children in the target window
        try
        {
            // The list is materialized once, so every kind below filters the same snapshot of the
            // tree.
            var visualChildren = targetWindow.GetVisualDescendants().ToList();

            // If docked window specified, filter to only its descendants
            if (hasDockedWindowFilter && dockedWindow != null)
            {
                var dockedRoot = dockedWindow;
                // The docked window's descendants replace the whole-window list. The docked window
                // is not among its own descendants, which is why it is reported separately near
                // the end.
                var dockedDescendants = dockedRoot.GetVisualDescendants().ToList();

                visualChildren = dockedDescendants;
            }

            // Collect Buttons
            Func<Button, bool> buttonFilter = hasDockedWindowFilter ? filter.MatchButton : filter.MatchButtonAlternate;
            // The filter methods depend on the docked flag: the Match methods are used with a
            // docked window and the Alternate ones without. In Avalonia, ToggleButton derives from
            // Button and CheckBox from ToggleButton, so one control can pass OfType in several
            // sections and be listed once for each section whose filter accepts it.
            var buttons = visualChildren.OfType<Button>().Where(buttonFilter).ToList();
            if (buttons.Count > 0)
            {
                var buttonList = new List<Dictionary<string, object>>();
                foreach (var button in buttons)
                {
                    // TranslatePoint maps the control's top-left corner into the reference
                    // visual's coordinates and returns null when no mapping exists. A null result
                    // is written as 0,0 below.
                    var buttonPos = button.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                    // Only width and height come from Bounds, because its position is relative to
                    // the parent rather than to the reference visual.
                    var buttonSize = button.Bounds;

                    // The int casts truncate toward zero, so an x of 12.7 becomes 12 and -0.4
                    // becomes 0.
                    buttonList.Add(new Dictionary<string, object>
                    {
                        ["type"] = "Button",
                        ["name"] = button.Name ?? "",
                        ["id"] = !string.IsNullOrEmpty(button.Name) ? button.Name : $"Button_{foundCount}",
                        ["bounds"] = new Dictionary<string, object>
                        {
                            ["x"] = (int)(buttonPos?.X ?? 0),
                            ["y"] = (int)(buttonPos?.Y ?? 0),
                            ["width"] = (int)buttonSize.Width,
                            ["height"] = (int)buttonSize.Height
                        }
                    });
                    // The counter advances after the entry is built, so the suffix equals the
                    // number of entries listed before this one.
                    foundCount++;
                }
                resultGC["Button"] = buttonList;
            }

            // Collect ToggleButtons
            Func<ToggleButton, bool> toggleFilter = hasDockedWindowFilter ? filter.MatchToggleButton : filter.MatchToggleButtonAlternate;
            var toggleButtons = visualChildren.OfType<ToggleButton>().Where(toggleFilter).ToList();
            if (toggleButtons.Count > 0)
            {
                var toggleList = new List<Dictionary<string, object>>();
                foreach (var tb in toggleButtons)
                {
                    var tbPos = tb.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                    var tbSize = tb.Bounds;

                    toggleList.Add(new Dictionary<string, object>
                    {
                        ["type"] = "ToggleButton",
                        ["name"] = tb.Name ?? "",
                        ["id"] = !string.IsNullOrEmpty(tb.Name) ? tb.Name : $"ToggleButton_{foundCount}",
                        ["bounds"] = new Dictionary<string, object>
                        {
                            ["x"] = (int)(tbPos?.X ?? 0),
                            ["y"] = (int)(tbPos?.Y ?? 0),
                            ["width"] = (int)tbSize.Width,
                            ["height"] = (int)tbSize.Height
                        }
                    });
                    foundCount++;
                }
                resultGC["ToggleButton"] = toggleList;
            }

            // Collect CheckBoxes
            Func<CheckBox, bool> checkBoxFilter = hasDockedWindowFilter ? filter.MatchCheckBox : filter.MatchCheckBoxAlternate;
            // Because of the inheritance noted above, CheckBoxes may already appear in the Button
            // and ToggleButton lists, depending on those filters.
            var checkBoxes = visualChildren.OfType<CheckBox>().Where(checkBoxFilter).ToList();
            if (checkBoxes.Count > 0)
            {
                var checkList = new List<Dictionary<string, object>>();
                foreach (var cb in checkBoxes)
                {
                    var cbPos = cb.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                    var cbSize = cb.Bounds;

                    checkList.Add(new Dictionary<string, object>
                    {
                        ["type"] = "CheckBox",
                        ["name"] = cb.Name ?? "",
                        ["id"] = !string.IsNullOrEmpty(cb.Name) ? cb.Name : $"CheckBox_{foundCount}",
                        ["bounds"] = new Dictionary<string, object>
                        {
                            ["x"] = (int)(cbPos?.X ?? 0),
                            ["y"] = (int)(cbPos?.Y ?? 0),
                            ["width"] = (int)cbSize.Width,
                            ["height"] = (int)cbSize.Height
                        }
                    });
                    foundCount++;
                }
                resultGC["CheckBox"] = checkList;
            }

            // Collect Sliders
            Func<Slider, bool> sliderFilter = hasDockedWindowFilter ? filter.MatchSlider : filter.MatchSliderAlternate;
            var sliders = visualChildren.OfType<Slider>().Where(sliderFilter).ToList();
            if (sliders.Count > 0)
            {
                var sliderList = new List<Dictionary<string, object>>();
                foreach (var s in sliders)
                {
                    var sPos = s.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                    var sSize = s.Bounds;

                    sliderList.Add(new Dictionary<string, object>
                    {
                        ["type"] = "Slider",
                        ["name"] = s.Name ?? "",
                        ["id"] = !string.IsNullOrEmpty(s.Name) ? s.Name : $"Slider_{foundCount}",
                        ["bounds"] = new Dictionary<string, object>
                        {
                            ["x"] = (int)(sPos?.X ?? 0),
                            ["y"] = (int)(sPos?.Y ?? 0),
                            ["width"] = (int)sSize.Width,
                            ["height"] = (int)sSize.Height
                        }
                    });
                    foundCount++;
                }
                resultGC["Slider"] = sliderList;
            }

            // Collect LSSSliders
            Func<LSSSlider, bool> lssSliderFilter = hasDockedWindowFilter ? filter.MatchLssSlider : filter.MatchLssSliderAlternate;
            // LSSSlider entries also carry the inner slider's value and the Title.
            var lssSliders = visualChildren.OfType<LSSSlider>().Where(lssSliderFilter).ToList();
            if (lssSliders.Count > 0)
            {
                var lssSliderList = new List<Dictionary<string, object>>();
                foreach (var ls in lssSliders)
                {
                    var lsPos = ls.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                    var lsSize = ls.Bounds;

                    // FindControl looks up a control named "slider" in the LSSSlider's name scope.
                    // When none is found the value stays 0, so a reported 0 can also mean no inner
                    // slider.
                    var innerSlider = ls.FindControl<Slider>("slider");
                    double value = 0;
                    if (innerSlider != null)
                    {
                        value = innerSlider.Value;
                    }

                    lssSliderList.Add(new Dictionary<string, object>
                    {
                        ["type"] = "LSSSlider",
                        ["name"] = ls.Name ?? "",
                        ["id"] = !string.IsNullOrEmpty(ls.Name) ? ls.Name : $"LSSSlider_{foundCount}",
                        ["value"] = value,
                        ["title"] = ls.Title ?? "",
                        ["bounds"] = new Dictionary<string, object>
                        {
                            ["x"] = (int)(lsPos?.X ?? 0),
                            ["y"] = (int)(lsPos?.Y ?? 0),
                            ["width"] = (int)lsSize.Width,
                            ["height"] = (int)lsSize.Height
                        }
                    });
                    foundCount++;
                }
                resultGC["LSSSlider"] = lssSliderList;
            }

            // Collect NumericUpDowns
            Func<NumericUpDown, bool> numericFilter = hasDockedWindowFilter ? filter.MatchNumericUpDown : filter.MatchesNumericUpDown;
            // From this kind on, the non-docked filter methods are the Matches ones rather than
            // the Alternate ones.
            var numericUpDowns = visualChildren.OfType<NumericUpDown>().Where(numericFilter).ToList();
            if (numericUpDowns.Count > 0)
            {
                var numList = new List<Dictionary<string, object>>();
                foreach (var nud in numericUpDowns)
                {
                    var nudPos = nud.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                    var nudSize = nud.Bounds;

                    numList.Add(new Dictionary<string, object>
                    {
                        ["type"] = "NumericUpDown",
                        ["name"] = nud.Name ?? "",
                        ["id"] = !string.IsNullOrEmpty(nud.Name) ? nud.Name : $"NumericUpDown_{foundCount}",
                        ["bounds"] = new Dictionary<string, object>
                        {
                            ["x"] = (int)(nudPos?.X ?? 0),
                            ["y"] = (int)(nudPos?.Y ?? 0),
                            ["width"] = (int)nudSize.Width,
                            ["height"] = (int)nudSize.Height
                        }
                    });
                    foundCount++;
                }
                resultGC["NumericUpDown"] = numList;
            }

            // Collect TextBoxes
            Func<TextBox, bool> textBoxFilter = hasDockedWindowFilter ? filter.MatchTextBox : filter.MatchesTextBox;
            var textBoxes = visualChildren.OfType<TextBox>().Where(textBoxFilter).ToList();
            if (textBoxes.Count > 0)
            {
                var textList = new List<Dictionary<string, object>>();
                foreach (var tb in textBoxes)
                {
                    var tbPos = tb.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                    var tbSize = tb.Bounds;

                    // TextBox entries also report the current text, with null written as an empty
                    // string.
                    textList.Add(new Dictionary<string, object>
                    {
                        ["type"] = "TextBox",
                        ["name"] = tb.Name ?? "",
                        ["id"] = !string.IsNullOrEmpty(tb.Name) ? tb.Name : $"TextBox_{foundCount}",
                        ["text"] = tb.Text ?? "",
                        ["bounds"] = new Dictionary<string, object>
                        {
                            ["x"] = (int)(tbPos?.X ?? 0),
                            ["y"] = (int)(tbPos?.Y ?? 0),
                            ["width"] = (int)tbSize.Width,
                            ["height"] = (int)tbSize.Height
                        }
                    });
                    foundCount++;
                }
                resultGC["TextBox"] = textList;
            }

            // Collect ComboBoxes
            Func<ComboBox, bool> comboBoxFilter = hasDockedWindowFilter ? filter.MatchComboBox : filter.MatchesComboBox;
            var comboBoxes = visualChildren.OfType<ComboBox>().Where(comboBoxFilter).ToList();
            if (comboBoxes.Count > 0)
            {
                var comboList = new List<Dictionary<string, object>>();
                foreach (var cb in comboBoxes)
                {
                    var cbPos = cb.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                    var cbSize = cb.Bounds;

                    comboList.Add(new Dictionary<string, object>
                    {
                        ["type"] = "ComboBox",
                        ["name"] = cb.Name ?? "",
                        ["id"] = !string.IsNullOrEmpty(cb.Name) ? cb.Name : $"ComboBox_{foundCount}",
                        ["bounds"] = new Dictionary<string, object>
                        {
                            ["x"] = (int)(cbPos?.X ?? 0),
                            ["y"] = (int)(cbPos?.Y ?? 0),
                            ["width"] = (int)cbSize.Width,
                            ["height"] = (int)cbSize.Height
                        }
                    });
                    foundCount++;
                }
                resultGC["ComboBox"] = comboList;
            }

            // Collect TabControls
            Func<TabControl, bool> tabControlFilter = hasDockedWindowFilter ? filter.MatchTabControl : filter.MatchesTabControl;
            var tabControls = visualChildren.OfType<TabControl>().Where(tabControlFilter).ToList();
            if (tabControls.Count > 0)
            {
                var tabList = new List<Dictionary<string, object>>();
                foreach (var tc in tabControls)
                {
                    var tcPos = tc.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                    var tcSize = tc.Bounds;

                    var tcInfo = new Dictionary<string, object>
                    {
                        ["type"] = "TabControl",
                        ["name"] = tc.Name ?? "",
                        ["id"] = !string.IsNullOrEmpty(tc.Name) ? tc.Name : $"TabControl_{foundCount}",
                        ["bounds"] = new Dictionary<string, object>
                        {
                            ["x"] = (int)(tcPos?.X ?? 0),
                            ["y"] = (int)(tcPos?.Y ?? 0),
                            ["width"] = (int)tcSize.Width,
                            ["height"] = (int)tcSize.Height
                        }
                    };

                    // Get TabItems inside
                    var tabItems = tc.GetVisualDescendants().OfType<TabItem>().ToList();
                    // The tab items are taken from each TabControl's own visual subtree without
                    // any filter, and they are nested in its entry under "TabItems".
                    if (tabItems.Count > 0)
                    {
                        var tabItemList = new List<Dictionary<string, object>>();
                        foreach (var ti in tabItems)
                        {
                            var tiPos = ti.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                            var tiSize = ti.Bounds;

                            // The counter is not advanced for tab items, so they are left out of
                            // "total", and unnamed items under one TabControl share a suffix. For
                            // example, two unnamed tabs after five counted controls are both
                            // TabItem_5.
                            tabItemList.Add(new Dictionary<string, object>
                            {
                                ["type"] = "TabItem",
                                ["name"] = ti.Name ?? "",
                                ["header"] = GetTabHeaderText(ti),
                                ["id"] = !string.IsNullOrEmpty(ti.Name) ? ti.Name : $"TabItem_{foundCount}",
                                ["bounds"] = new Dictionary<string, object>
                                {
                                    ["x"] = (int)(tiPos?.X ?? 0),
                                    ["y"] = (int)(tiPos?.Y ?? 0),
                                    ["width"] = (int)tiSize.Width,
                                    ["height"] = (int)tiSize.Height
                                }
                            });
                        }
                        tcInfo["TabItems"] = tabItemList;
                    }

                    tabList.Add(tcInfo);
                    // The TabControl is counted only after its items, so it and its unnamed items
                    // use the same suffix number.
                    foundCount++;
                }
                resultGC["TabControl"] = tabList;

                // Collect all TabItems in the searched area
                Func<TabItem, bool> tabItemFilter = hasDockedWindowFilter ? filter.MatchTabItem : filter.MatchesTabItem;
                // This section runs only when at least one TabControl passed its filter. It lists
                // TabItems from the whole scanned area through the tab item filter, so a tab can
                // appear both nested above and here.
                var standaloneTabItems = visualChildren.OfType<TabItem>().Where(tabItemFilter).ToList();
                if (standaloneTabItems.Count > 0)
                {
                    var tabItemList = new List<Dictionary<string, object>>();
                    foreach (var ti in standaloneTabItems)
                    {
                        var tiPos = ti.TranslatePoint(new Point(0, 0), dockedWindow ?? targetWindow);
                        var tiSize = ti.Bounds;

                        tabItemList.Add(new Dictionary<string, object>
                        {
                            ["type"] = "TabItem",
                            ["name"] = ti.Name ?? "",
                            ["header"] = GetTabHeaderText(ti),
                            ["id"] = !string.IsNullOrEmpty(ti.Name) ? ti.Name : $"TabItem_{foundCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)(tiPos?.X ?? 0),
                                ["y"] = (int)(tiPos?.Y ?? 0),
                                ["width"] = (int)tiSize.Width,
                                ["height"] = (int)tiSize.Height
                            }
                        });
                    }
                    resultGC["TabItem"] = tabItemList;
                }
            }

            // With a docked window selected, it is reported as a single dictionary rather than a
            // list.
            if (hasDockedWindowFilter && dockedWindow != null)
            {
                // Report the selected docked window itself
                var pdwSize = dockedWindow.Bounds;
                // Its position is measured against the target window, since measuring against
                // itself would always give 0,0. It is not added to "total".
                var pdwPos = dockedWindow.TranslatePoint(new Point(0, 0), targetWindow);

                resultGC["ParentDockWindow"] = new Dictionary<string, object>
                {
                    ["type"] = "ParentDockWindow",
                    ["name"] = dockedWindow.Name ?? "",
                    ["id"] = !string.IsNullOrEmpty(dockedWindow.Name) ? dockedWindow.Name : $"ParentDockWindow_{foundCount}",
                    ["bounds"] = new Dictionary<string, object>
                    {
                        ["x"] = (int)(pdwPos?.X ?? 0),
                        ["y"] = (int)(pdwPos?.Y ?? 0),
                        ["width"] = (int)pdwSize.Width,
                        ["height"] = (int)pdwSize.Height
                    }
                };
            }
            else
            {
                // Collect ParentDockWindows (only when no specific docked window filter)
                var dockedWindows = visualChildren.OfType<ParentDockWindow>().ToList();
                // Without a docked filter, every ParentDockWindow in the scan is listed
                // unfiltered, positioned against the target window, and counted.
                if (dockedWindows.Count > 0)
                {
                    var dockedList = new List<Dictionary<string, object>>();
                    foreach (var pdw in dockedWindows)
                    {
                        var pdwPos = pdw.TranslatePoint(new Point(0, 0), targetWindow);
                        var pdwSize = pdw.Bounds;

                        dockedList.Add(new Dictionary<string, object>
                        {
                            ["type"] = "ParentDockWindow",
                            ["name"] = pdw.Name ?? "",
                            ["id"] = !string.IsNullOrEmpty(pdw.Name) ? pdw.Name : $"ParentDockWindow_{foundCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)(pdwPos?.X ?? 0),
                                ["y"] = (int)(pdwPos?.Y ?? 0),
                                ["width"] = (int)pdwSize.Width,
                                ["height"] = (int)pdwSize.Height
                            }
                        });
                        foundCount++;
                    }
                    resultGC["ParentDockWindow"] = dockedList;
                }
            }

            // The total covers every listed entry except tab items and the single selected docked
            // window.
            resultGC["total"] = foundCount;
        }
        catch (System.Exception exGC)
        {
            // Any exception during the scan is written to the console. It replaces the whole
            // result with the message and stack trace, so the entries gathered so far are dropped.
            Console.WriteLine($"!!! MCP: ExecuteGetControls error: {exGC} !!!");
            return new Dictionary<string, object> { ["error"] = exGC.Message, ["stacktrace"] = exGC.StackTrace ?? "" };
        }

        // On success, only kinds with at least one entry appear as keys, next to "total", which is
        // 0 when nothing matched.
        return resultGC;
    }
}
