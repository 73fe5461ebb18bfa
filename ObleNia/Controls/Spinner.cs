using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObleNia.Controls
{
    /// <summary>
    /// A busy overlay laid over the controls beneath it. It stays shown while any action that
    /// AsyncExecute started is still running.
    /// </summary>
    public class Spinner : Border
    {
        /// <summary>
        /// Read and changed only on the UI thread.
        /// </summary>
        private int running;

        public Spinner()
        {
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF));
            Visibility = Visibility.Collapsed;
            Child = new ProgressBar { IsIndeterminate = true, Width = 200, Height = 16 };
        }

        /// <summary>
        /// Runs the action on a worker thread. An exception that escapes it is shown in a message
        /// box.
        /// </summary>
        public void AsyncExecute(Action action)
        {
            Dispatcher.Invoke(() =>
            {
                running++;
                Visibility = Visibility.Visible;
            });
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Dispatcher.Invoke(() => MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error));
                }
                finally
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (--running == 0)
                        {
                            Visibility = Visibility.Collapsed;
                        }
                    });
                }
            });
        }
    }
}
