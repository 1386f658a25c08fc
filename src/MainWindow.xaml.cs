/*
 * Shows kitchen orders as big numbered tiles on a chosen monitor, always on top. The constructor
 * starts a background version check, then load() places the window and starts a one-second timer,
 * and obnov() rebuilds the tiles on each tick. Orders are the .akv files in an exchange folder;
 * the file name becomes the tile number. Settings are two small text files next to the executable,
 * read and written with ReadBD and WriteBD, which retry when the file is busy.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;

namespace Fastfood_display
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Folder scanned for order files. load() sets it, and obnov() reads it.
        /// </summary>
        string folder_obmen = "";
        /// <summary>
        /// Compared with the number the server returns; only a larger server number starts an
        /// update.
        /// </summary>
        private const int versia = 2;
        private const string server = "https://updates.example/programs/fastfood/";
        /// <summary>
        /// load() must run before obnov(), because obnov() reads folder_obmen, which load() sets.
        /// The version check runs on its own thread alongside both.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Проверка версии
            proverka_versii();

            // Загрузка
            load();

            // Отображение экранов
            obnov();

            this.Topmost = true;
        }

        void proverka_versii()
        {
            // A background thread keeps the network call off the UI thread, and IsBackground lets
            // the process exit while the request is still pending.
            new System.Threading.Thread(()=>
            {
                // Any network or parsing error is swallowed, so the display keeps working without
                // an update check.
                try
                {
                    // Запрос на сервер
                    System.Net.WebRequest request = System.Net.WebRequest.Create(server + "nomer_display");

                    // Проверка на null
                    if (request != null)
                    {
                        System.Net.WebResponse response = request.GetResponse();
                        System.IO.Stream dataStream = response.GetResponseStream();

                        // Чтение
                        System.IO.StreamReader reader = new System.IO.StreamReader(dataStream, Encoding.UTF8);
                        string dataString = reader.ReadToEnd();

                        // Обработка
                        if (dataString != "" && dataString != null)
                        {
                            // A non-numeric reply parses to 0, which never exceeds versia, so no
                            // update starts.
                            int.TryParse(dataString, out int vers);

                            // The updater receives "<server><assembly name>.exe|<assembly
                            // name>.exe". Shutdown goes through the Dispatcher because this code
                            // runs off the UI thread.
                            if (vers > versia)
                            {
                                // Запуск самообновления
                                System.Diagnostics.Process.Start("update", server + (GetType().Assembly.FullName.Split(','))[0] + ".exe" + "|" + (GetType().Assembly.FullName.Split(','))[0] + ".exe");

                                // Закрыть программу
                                Dispatcher.Invoke(() => Application.Current.Shutdown());
                            }
                        }
                    }
                }
                catch { }
            })
            { IsBackground = true }.Start();
        }

        void load()
        {
            // Загрузка настроек
            int index = 0;
            // Holds the monitor index. If it is missing, a file containing "0" is created so the
            // value can be edited later.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\index_display.akv"))
                int.TryParse(ReadBD(AppDomain.CurrentDomain.BaseDirectory + "\\index_display.akv"), out index);
            else
            {
                WriteBD(AppDomain.CurrentDomain.BaseDirectory + "\\index_display.akv", "0");
                index = 0;
                
            }

            // An index outside the monitor list falls back to 0. For example, index 3 with two
            // monitors shows on the first.
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            // Нет такого экрана - показываем на первом
            if (index < 0 || index >= screens.Length)
                index = 0;
            // The window takes the chosen screen's bounds, so it covers that whole monitor.
            Point location = new Point(screens[index].Bounds.Location.X, screens[index].Bounds.Location.Y);
            
            this.Left = location.X;
            this.Top = location.Y;
            this.Width = screens[index].Bounds.Width;
            this.Height = screens[index].Bounds.Height;


            // If no exchange folder is configured, the program's own folder is used and saved as
            // the default.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\obmen_folder.akv"))
                folder_obmen = ReadBD(AppDomain.CurrentDomain.BaseDirectory + "\\obmen_folder.akv");
            else
            {
                WriteBD(AppDomain.CurrentDomain.BaseDirectory + "\\obmen_folder.akv", AppDomain.CurrentDomain.BaseDirectory);
                folder_obmen = AppDomain.CurrentDomain.BaseDirectory;
            }

            // Создание таймера
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

            timer.Tick += new EventHandler(this.timer_Tick);
            // One-second interval, so new or removed order files show up within about a second.
            timer.Interval = new TimeSpan(0, 0, 0, 1);
            timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Обновление
            obnov();
        }

        void obnov()
        {
            // Очистка списка
            panel1.Children.Clear();
            
            // Errors such as a missing folder are swallowed, leaving the panel empty until the
            // next tick.
            try
            {
                // Список файлов
                var files = from f in Directory.GetFiles(folder_obmen) orderby Directory.GetCreationTime(f) select f;
                

                // Files are sorted oldest first by creation time, so the earliest order appears
                // first in the panel.
                foreach (var file in files)
                {
                    // Наименование блюда
                    string name = "";
                    byte status = 0;

                    // Файлы настроек - не заказы
                    string file_name = System.IO.Path.GetFileName(file);
                    // Only .akv files count as orders, excluding paths that contain ".txt" and the
                    // two settings files.
                    if (file.IndexOf(".txt") == -1 && file.IndexOf(".akv") != -1 && file_name != "index_display.akv" && file_name != "obmen_folder.akv")
                    {
                        name = file_name.Replace(".akv", "");
                        // status is always 2 here, so every tile gets a white background.
                        status = 2;

                        // Создание канвас
                        Canvas canvas = new Canvas();
                        canvas.Tag = name;
                        canvas.Width = 300;
                        canvas.Height = 300;

                        // Создание рамки
                        Border border = new Border();
                        border.Width = 300;
                        border.Height = 300;
                        border.BorderBrush = Brushes.Black;
                        border.BorderThickness = new Thickness(10);
                        canvas.Children.Add(border);

                        // Установка цветов
                        // Готово
                        if (status == 2)
                            canvas.Background = new SolidColorBrush(Color.FromRgb(255, 255, 255));

                        // Установка отступа
                        canvas.Margin = new Thickness(25);

                        // Создание лэйбла
                        Label label = new Label();
                        label.Tag = name;
                        // Only the first two characters fit the 180-point label. For example,
                        // "123.akv" gives the name "123" and the label "12".
                        string name_2 = name;
                        if (name_2.Length > 2)
                            name_2 = name_2.Substring(0, 2);

                        label.Content = name_2;
                        label.Width = 300;
                        label.Height = 300;
                        label.FontSize = 180;
                        label.HorizontalContentAlignment = HorizontalAlignment.Center;
                        label.VerticalContentAlignment = VerticalAlignment.Center;
                        canvas.Children.Add(label);

                        // Добавление блюда
                        panel1.Children.Add(canvas);
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        // Метод записи текста в файл
        public static void WriteBD(string put, string text)
        {
            // Set to true after a failed attempt, so the loop runs again.
            bool fal = false;
            int popytki = 0;

            // Gives up after 10 failures. The 10th failure makes ++popytki equal 10, which is not
            // < 10, so the loop stops. FileMode.Create replaces the old content.
            do
            {
                try
                {
                    // Создание потока для записи
                    StreamWriter sw = new StreamWriter(new FileStream(put, FileMode.Create, FileAccess.Write, FileShare.Read));

                    // Записываем текст
                    sw.Write(text);

                    // Закрываем поток
                    sw.Close();

                    // Ошибки нет, запись удачна
                    fal = false;
                }
                catch (Exception)
                {
                    // Были ошибки, повторяем, но не больше 10 попыток
                    fal = ++popytki < 10;
                }
            } while (fal);
        }

        // Метод чтения текста из файла
        public static string ReadBD(string put)
        {
            // There is no attempt limit here, so a read that keeps failing keeps retrying.
            bool fal = false;
            string text = "";

            // A missing file returns "". FileShare.ReadWrite lets the file be read while another
            // process is writing it.
            if (File.Exists(put))
            {
                do
                {
                    try
                    {
                        // Создание потока на чтение
                        StreamReader sr = new StreamReader(new FileStream(put, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                        // Считывание всего текста
                        text = sr.ReadToEnd();

                        // Закрытие потока
                        sr.Close();

                        // Чтение прошло без ошибок
                        fal = false;
                    }
                    catch
                    {
                        fal = true;
                    }
                } while (fal);
            }

            // Возврат результата
            return text;
        }
    }
}
