using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TechnicLibraryManager;

namespace TechnicLibraryExample
{
    /// <summary>
    /// Plays the host program: sets where the technic database lives, opens it, and offers the
    /// library's two windows.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();

            TechnicLibraryManager.TechnicLibraryManager.GetInstance().DataBasePath =
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data") + Path.DirectorySeparatorChar;
            DataTransfer.GetInstance().Initialize();

            var manageButton = new Button { Content = "工艺库管理", Margin = new Thickness(10), Padding = new Thickness(10, 5, 10, 5) };
            manageButton.Click += (sender, e) =>
            {
                var managerPage = new ManagerPage();
                // 导入 bubbles ImportClick up to the window for the host to handle.
                managerPage.AddHandler(TechnicLibraryPage.ImportClickEvent, new RoutedEventHandler((s, args) =>
                    MessageBox.Show(((TechnicLibraryPage)args.Source).SelectedLayerParams, "SelectedLayerParams")));
                managerPage.ShowDialog();
            };

            var selectButton = new Button { Content = "选择工艺", Margin = new Thickness(10), Padding = new Thickness(10, 5, 10, 5) };
            selectButton.Click += (sender, e) =>
            {
                var selectPage = new SelectPage();
                selectPage.ShowDialog();
                MessageBox.Show(selectPage.LayerParams ?? "(未选择工艺)", "LayerParams");
            };

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            buttons.Children.Add(manageButton);
            buttons.Children.Add(selectButton);

            var mainWindow = new Window { Title = "工艺库示例", Width = 400, Height = 200, Content = buttons };
            application.Run(mainWindow);
        }
    }
}
