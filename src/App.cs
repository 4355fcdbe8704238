/*
 * Makes MainPage the root page of the application as soon as it is created.
 */
using Xamarin.Forms;

namespace BombDefuse
{
    public class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }
    }
}
