// Stand-in for the maker's SPIWPFLib: alerts, confirms and error notices through WPF's own MessageBox,
// themes from the system colours, and fitting a window onto its screen.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SPIWPFLib
{
    public class WPFThemes
    {
        /// <summary>Shows Msg in a message box owned by Owner; from any thread (it runs on the UI thread).</summary>
        public void DisplayAlert(string Msg, Window Owner = null)
        {
            Show(Owner, Msg, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>Asks Msg with Yes and No; true when the user answers Yes.</summary>
        public bool DisplayConfirm(string Msg, Window Owner)
        {
            return Show(Owner, Msg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>Tells the user of an unexpected exception, with its details.</summary>
        public void DebugNotify(Exception ex, Window Owner = null)
        {
            Show(Owner, ex.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private static MessageBoxResult Show(Window Owner, string Msg, MessageBoxButton Buttons, MessageBoxImage Image)
        {
            Func<MessageBoxResult> show = () => Owner == null
                ? MessageBox.Show(Msg, Application.Current?.MainWindow?.Title ?? "", Buttons, Image)
                : MessageBox.Show(Owner, Msg, Owner.Title, Buttons, Image);
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess() ? show() : dispatcher.Invoke(show);
        }

        /// <summary>Gives the window the system's window colours.</summary>
        public void SetWindowToTheme(Window Window)
        {
            Window.Background = SystemColors.WindowBrush;
            Window.Foreground = SystemColors.WindowTextBrush;
        }

        /// <summary>Gives the panel (and, when SetChildren, its direct child controls) the given or the system's control colours.</summary>
        public void SetPanelToTheme(Panel Panel, Brush Background = null, Brush Foreground = null, Brush ChildBackground = null,
                                    bool SetBackground = true, bool SetForeground = true, bool SetChildren = true)
        {
            if (SetBackground) Panel.Background = Background ?? SystemColors.ControlBrush;
            if (SetForeground) TextElement.SetForeground(Panel, Foreground ?? SystemColors.ControlTextBrush);
            if (!SetChildren) return;
            foreach (UIElement child in Panel.Children)
                if (child is Control control) control.Background = ChildBackground ?? SystemColors.WindowBrush;
        }
    }

    public static class WPFScreen
    {
        /// <summary>Keeps the window within the work area of the screen: no larger than it and not past its edges.</summary>
        public static void FitOntoScreen(Window Window, SizeChangedEventArgs e)
        {
            Rect area = SystemParameters.WorkArea;
            if (e.NewSize.Width > area.Width) Window.Width = area.Width;
            if (e.NewSize.Height > area.Height) Window.Height = area.Height;
            Window.Left = Math.Max(area.Left, Math.Min(Window.Left, area.Right - Math.Min(e.NewSize.Width, area.Width)));
            Window.Top = Math.Max(area.Top, Math.Min(Window.Top, area.Bottom - Math.Min(e.NewSize.Height, area.Height)));
        }
    }
}
