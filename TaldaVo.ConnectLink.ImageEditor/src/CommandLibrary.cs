/*
 * Supplies the editor's shared WPF routed commands as static properties. Each command is created
 * the first time its property is read and then cached in a thread-static backing field. Views
 * attach handlers to these instances through CommandBindings. The keyboard gestures on the zoom,
 * fit, actual-size and tool commands belong to the command itself, so any element whose command
 * route handles a command also responds to its keys. The cache is per thread, so code on two
 * different UI threads gets two different command objects, and a binding made with one does not
 * match an invocation of the other.
 */
using System;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.ImageEditor
{
    public static class CommandLibrary
    {
        #region Fields

        /// <summary>
        /// Every backing field stays null until its property is first read on a given thread.
        /// [ThreadStatic] gives each thread its own slot, so these fields use no initializers,
        /// because a static field initializer would run only on the first thread.
        /// </summary>
        [ThreadStatic] private static RoutedUICommand? DiscardChangesRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? ApplyChangesRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? ZoomInRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? ZoomOutRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? FitWindowRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? ActualSizeRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? NoToolRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? ArrowToolRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? PenToolRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? TextToolRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? RegionSelectToolRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? FreeTransformToolRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? AdjustmentItemRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? ApplyToolRoutedCommand;
        [ThreadStatic] private static RoutedUICommand? DiscardToolRoutedCommand;

        #endregion

        #region ToolItem Commands

        /// <summary>
        /// In each RoutedUICommand the first string is the display text and the second is the
        /// command name. These two commands carry no input gestures, so they run only when a
        /// control or code invokes them.
        /// </summary>
        public static RoutedUICommand DiscardChanges => DiscardChangesRoutedCommand ??= new RoutedUICommand("Discard Changes", "DiscardChanges", typeof(CommandLibrary));
        public static RoutedUICommand ApplyChanges => ApplyChangesRoutedCommand ??= new RoutedUICommand("Apply Changes", "ApplyChanges", typeof(CommandLibrary));
        #endregion

        #region ImageEditorView

        /// <summary>
        /// Three gestures zoom in: the main-keyboard plus key with and without Shift, and the
        /// keypad Add key. Only the first gesture supplies a display string.
        /// </summary>
        public static RoutedUICommand ZoomIn => ZoomInRoutedCommand ??= new RoutedUICommand(
            "Zoom In", "ZoomIn", typeof(CommandLibrary),
            new InputGestureCollection{
                new KeyGesture(Key.OemPlus, ModifierKeys.None, "+"),
                new KeyGesture(Key.OemPlus, ModifierKeys.Shift),
                new KeyGesture(Key.Add)});

        /// <summary>
        /// Mirrors ZoomIn with the minus and keypad Subtract keys.
        /// </summary>
        public static RoutedUICommand ZoomOut => ZoomOutRoutedCommand ??= new RoutedUICommand(
            "Zoom Out", "ZoomOut", typeof(CommandLibrary),
            new InputGestureCollection
            {
                new KeyGesture(Key.OemMinus, ModifierKeys.None, "-"),
                new KeyGesture(Key.OemMinus, ModifierKeys.Shift),
                new KeyGesture(Key.Subtract)
            });

        /// <summary>
        /// Ctrl+B is the only gesture and carries its own display string.
        /// </summary>
        public static RoutedUICommand FitWindow => FitWindowRoutedCommand ??= new RoutedUICommand("Fit Window", "FitWindow", typeof(CommandLibrary), new InputGestureCollection { new KeyGesture(Key.B, ModifierKeys.Control, "Ctrl+B") });

        /// <summary>
        /// Ctrl+Shift+A differs from ArrowTool's Ctrl+A only by Shift. KeyGesture matches the exact
        /// modifier set, so the two shortcuts do not collide.
        /// </summary>
        public static RoutedUICommand ActualSize => ActualSizeRoutedCommand ??= new RoutedUICommand("Actual Size", "ActualSize", typeof(CommandLibrary),
            new InputGestureCollection { new KeyGesture(Key.A, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+A") });
        #endregion
        #region ToolMode options

        /// <summary>
        /// Has no gesture and uses its name as display text.
        /// </summary>
        public static RoutedUICommand NoTool => NoToolRoutedCommand ??= new RoutedUICommand("NoTool", "NoTool", typeof(CommandLibrary));
        /// <summary>
        /// Each tool command from here on is bound to Ctrl plus a letter and has a readable display
        /// text.
        /// </summary>
        public static RoutedUICommand ArrowTool => ArrowToolRoutedCommand ??= new RoutedUICommand(
            "Arrow", "ArrowTool", typeof(CommandLibrary),
            new InputGestureCollection{ new KeyGesture(Key.A, ModifierKeys.Control, "Ctrl+A")});

        public static RoutedUICommand PenTool => PenToolRoutedCommand ??= new RoutedUICommand(
            "Pen", "PenTool", typeof(CommandLibrary),
            new InputGestureCollection { new KeyGesture(Key.P, ModifierKeys.Control, "Ctrl+P") });

        public static RoutedUICommand TextTool => TextToolRoutedCommand ??= new RoutedUICommand(
            "Text", "TextTool", typeof(CommandLibrary),
            new InputGestureCollection
            {
                new KeyGesture(Key.T, ModifierKeys.Control, "Ctrl+T")
            });

        public static RoutedUICommand RegionSelectTool => RegionSelectToolRoutedCommand ??= new RoutedUICommand(
            "Crop / Highlight Region", "RegionSelectTool", typeof(CommandLibrary),
            new InputGestureCollection
            {
                new KeyGesture(Key.R, ModifierKeys.Control, "Ctrl+R")
            });

        public static RoutedUICommand FreeTransformTool => FreeTransformToolRoutedCommand ??= new RoutedUICommand(
            "Rotate / Transform", "FreeTransformTool", typeof(CommandLibrary),
            new InputGestureCollection
            {
                new KeyGesture(Key.F, ModifierKeys.Control, "Ctrl+F")
            });
        #endregion

        #region Adjustments

        /// <summary>
        /// These three commands have no gestures and show their names as display text.
        /// </summary>
        public static RoutedUICommand AdjustmentItem => AdjustmentItemRoutedCommand ??= new RoutedUICommand("AdjustmentItem", "AdjustmentItem", typeof(CommandLibrary));
        public static RoutedUICommand ApplyTool => ApplyToolRoutedCommand ??= new RoutedUICommand("ApplyTool",  "ApplyTool", typeof(CommandLibrary));
        public static RoutedUICommand DiscardTool => DiscardToolRoutedCommand ??= new RoutedUICommand("DiscardTool", "DiscardTool", typeof(CommandLibrary));

        #endregion
    }
}
