/*
 * Simulates pointer input on the main window for MCP commands and reports that window's screen
 * position. A pointer action reads x, y and mode from the parameter dictionary. It then either
 * converts the point to screen coordinates and drives the real cursor through MouseInjector, or
 * hit-tests the window and raises pointer events directly on the control found there. Both methods
 * look up the window in ApplicationHost's context on each call and do nothing useful when no main
 * window is open. They turn exceptions into console messages or an error dictionary rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia;
using LSS.GUI.MainWindow;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

public static partial class McpCommands
{
    // The name the pointer_down/pointer_up commands (McpCommands.7.cs) call it by.
    static void HandlePointerEvent(string type, Dictionary<string, object> parameters) => HandlePointerAction(type, parameters);

    /// <summary>
    /// type is matched exactly against pointer_down, pointer_move and pointer_up; for any other
    /// string, both branches do nothing.
    /// </summary>
    static void HandlePointerAction(string type, Dictionary<string, object> parameters)
    {
        try
        {
            int x = 0, y = 0;
            string mode = "headless"; // Default mode
            
            if (parameters != null)
            {
                // Values go through ToString before Convert.ToInt32, so both a string "12" and a
                // boxed 12 work, but "12.5" throws FormatException and ends in the catch below.
                if (parameters.ContainsKey("x")) x = Convert.ToInt32(parameters["x"].ToString());
                if (parameters.ContainsKey("y")) y = Convert.ToInt32(parameters["y"].ToString());
                if (parameters.ContainsKey("mode")) mode = parameters["mode"].ToString() ?? "headless";
            }

            var context = ApplicationHost.GetInstance().Context;
            if (context.MainOpenedWindow != null)
            {
                var window = context.MainOpenedWindow;
                
                // Mode matching ignores case; any other value, including a misspelling, falls
                // through to the headless path.
                if (string.Equals(mode, "visible", StringComparison.OrdinalIgnoreCase) || 
                    string.Equals(mode, "os", StringComparison.OrdinalIgnoreCase) || 
                    string.Equals(mode, "native", StringComparison.OrdinalIgnoreCase))
                {
                    // For OS level simulation, inject the input at screen coordinates
                    window.Activate();
                    
                    // x and y are window-relative, and PointToScreen returns integer device
                    // pixels: (10,20) in a window whose client area starts at (100,200) on a
                    // 1.0-scaled screen gives (110,220).
                    var screenPoint = window.PointToScreen(new Point(x, y));
                    int screenX = screenPoint.X;
                    int screenY = screenPoint.Y;

                    if (type == "pointer_down") MouseInjector.PressLeftButton(screenX, screenY);
                    else if (type == "pointer_move") MouseInjector.MoveCursor(screenX, screenY);
                    else if (type == "pointer_up") MouseInjector.ReleaseLeftButton(screenX, screenY);
                    
                    // Returning here stops OS injection from also raising a synthetic event on the
                    // control.
                    return;
                }

                // Headless/Deep mode: Route to specific visual element
                var pos = new Point(x, y);
                // Only visuals that can receive routed events count, so purely visual elements at
                // the point are skipped.
                var visuals = window.GetVisualsAt(pos).OfType<Interactive>();
                var target = visuals.FirstOrDefault();

                if (target == null)
                {
                    Console.WriteLine($"!!! MCP: pointer action - no control at ({x},{y}) !!!");
                    return;
                }

                // The event args need coordinates relative to the target; if no translation
                // exists, the event is raised at the target's origin.
                var localPoint = window.TranslatePoint(pos, target) ?? new Point(0,0);
                
                if (type == "pointer_down")
                {
                    var args = MouseInjector.CreatePointerPressedArgs(target, localPoint);
                    // When MouseInjector returns null args, no event is raised and nothing is
                    // logged.
                    if (args != null) target.RaiseEvent(args);
                }
                else if (type == "pointer_move")
                {
                    var args = MouseInjector.CreatePointerMovedArgs(target, localPoint);
                    if (args != null) target.RaiseEvent(args);
                }
                else if (type == "pointer_up")
                {
                    var args = MouseInjector.CreatePointerReleasedArgs(target, localPoint);
                    if (args != null) target.RaiseEvent(args);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"!!! MCP: pointer action error: {ex.Message} !!!");
        }
    }

    static Dictionary<string, object> GetWindowPosition(Dictionary<string, object> parameters)
    {
        try
        {
            var context = ApplicationHost.GetInstance().Context;
            if (context.MainOpenedWindow != null)
            {
                var window = context.MainOpenedWindow;
                // Use PointToScreen to get the window's actual screen position
                var screenPos = window.PointToScreen(new Point(0, 0));
                // This is the client-area origin in screen pixels, the same conversion used for
                // OS-level pointer injection, so callers can map window points to screen points.
                return new Dictionary<string, object>
                {
                    { "x", screenPos.X },
                    { "y", screenPos.Y }
                };
            }
            // Callers detect failure by the presence of an "error" key rather than by an
            // exception.
            return new Dictionary<string, object> { { "error", "MainWindow not found" } };
        }
        catch (Exception ex)
        {
            Console.WriteLine($"!!! MCP: get_window_position error: {ex.Message} !!!");
            return new Dictionary<string, object> { { "error", ex.Message } };
        }
    }
}
