/*
 * Runs a single-page game in which four numbered buttons hide one bomb and the player must turn
 * the three safe buttons green before a nine-second countdown ends. Pressing a button shows a
 * frame and locks the other three. Releasing it unlocks them and passes the button to Playing,
 * which ends the round through Lose (red) or CheckWin (green). Shared fields hold the bomb number,
 * the per-button found flags b1..b4, the countdown and the score. The score carries over after
 * each win; after a loss, BtnNext resets it through PlayAgain. Three helps can each be used once
 * per game, and the best score is kept in Application.Current.Properties under "hightscore".
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BombDefuse
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// score starts at -1 so the first nextPlay raises it to 0. bomb is the winning-to-avoid
        /// button number 1–4. b1..b4 are 0/1 flags for buttons found green, and sec is the
        /// countdown, which stays within 0–9.
        /// </summary>
        int score = -1, bomb ,sec = 9 , b1=0,b2=0,b3=0,b4=0 , hightscore = 0 ;
        /// <summary>
        /// True while the matching help is still unused in this game; DisableAllB only re-enables
        /// help buttons whose flag is still true.
        /// </summary>
        private bool h1= true , h2=true , h3=true ;
        /// <summary>
        /// Set once the page is popped; the timer callback returns its negation, so the timer stops
        /// on the next tick.
        /// </summary>
        private bool popped = false;
        public MainPage()
        {
            InitializeComponent();
            bombImage.Source = ImageSource.FromFile(loadImage("a.png"));
            bombImage.Source = ImageSource.FromFile(loadImage("b.png"));
            bombImage.Source = ImageSource.FromFile(loadImage("c.png"));
            bombImage.Source = ImageSource.FromFile(loadImage("d.png"));
            bombImage.Source = ImageSource.FromFile(loadImage("e.png"));
            // Restores the stored best score, so "Best" survives across launches of the page.
            if (Application.Current.Properties.ContainsKey("hightscore"))
            {
               hightscore=Convert.ToInt32( Application.Current.Properties["hightscore"]);
            }
            facebook.Image = loadImage("faba.png");
            twitter.Image = loadImage("tihai.png");
            github.Image = loadImage("gitba.png");
            // Play happens on Released, while Pressed only swaps the image and locks the other
            // buttons, so each press-release pair is one move.
            btn1.Released += Btn1_Released;
            btn2.Released += Btn2_Released;
            btn3.Released += Btn3_Released;
            btn4.Released += Btn4_Released;
            btn5.Released += Btn5_Released;
            btn5.IsVisible = false;
            btn1.Pressed += Btn1_Pressed;
            btn2.Pressed += Btn2_Pressed;
            btn3.Pressed += Btn3_Pressed;
            btn4.Pressed += Btn4_Pressed;
            again.Clicked+=Button_Clicked_1;
            btnNext.Clicked += BtnNext_Clicked;
            // PlayAgain resets the game and nextPlay starts round one, turning score from -1 to 0.
            PlayAgain();
            nextPlay();
            // Fires every second until the page is popped, then returns false so it stops. The
            // countdown only advances while fewer than three of b1..b4 are set. Lose sets all
            // four, so after a loss or a win the clock freezes.
            Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                if (!popped && b1 + b2+ b3 +b4 < 3)
                {
                    if (sec > 0)
                    {
                        sec--;
                    }
                    else
                    {
                        Lose();
                    }
                    // The "00:0" prefix gives a correct two-digit display only because sec never
                    // exceeds 9.
                    time.Text = "Remaining Time: 00:0" + sec.ToString();
                }
                return !popped;
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // The dialog is awaited on the main thread while the override returns immediately, so
            // the back press is consumed and the page stays open unless the user answers Yes.
            Device.BeginInvokeOnMainThread(async () => {
                var answer = await DisplayAlert("Alert", "Do you really want to exit?", "Yes", "No");
                if (answer == true)
                {
                    await Navigation.PopAsync();
                    // Set only after PopAsync completes, so the timer may run one more tick before
                    // it stops.
                    popped = true;
                }
            });
            return true;
        }
        private void PlayAgain()
        {
            DisableBB(true);
            h1 = true; h2 = true; h3 = true;
            help1.IsEnabled = true; help2.IsEnabled = true; help3.IsEnabled = true;
            bomb =0; score = -1; b1 = 0; b2 = 0; b3 = 0; b4 = 0; sec = 9;
           
            title.Text = "DEFUSE THE BOMB!";
            bombImage.Source = ImageSource.FromFile(loadImage("a.png"));
        }
        private void BtnNext_Clicked(object sender, EventArgs e)
        {
            // A red button means the bomb was pressed, and a flag sum of 4 is only reachable
            // through Lose, which also covers a timeout. Either case resets the score, while a win
            // (sum 3) keeps it and nextPlay adds one.
            if (btn1.BackgroundColor == Color.Red ||
                btn2.BackgroundColor == Color.Red ||
                btn3.BackgroundColor == Color.Red ||
                btn4.BackgroundColor == Color.Red ||
                (b1 + b2 + b3 + b4) == 4)
            {
                PlayAgain();
            }
            nextPlay();
        }
        /// <summary>
        /// Returns a path, not an image: Android gets the "drawable/" folder prefix and every other
        /// platform gets "sp/", so "a.png" becomes "drawable/a.png" on Android.
        /// </summary>
        private string loadImage(string namefile)
        {
            if (Device.OS == TargetPlatform.Windows)
            {
                 namefile = "sp/"+namefile;
            }
             else if(Device.OS == TargetPlatform.Android)
            {
                namefile = "drawable/"+namefile;
            }
            else
            {
                namefile = "sp/" + namefile;

            }
            return namefile;
        }
        private void nextPlay()
        {
            // Per-round reset; the help flags h1..h3 are left untouched, so a help used in one
            // round stays spent until PlayAgain.
            b1 = 0; b2 = 0; b3 = 0; b4 = 0; sec = 9;
            DisableBB(true);
            time.Text = "Remaining Time: 00:0" + sec.ToString();
            title.Text = "DEFUSE THE BOMB!";
            bombImage.Source = ImageSource.FromFile(loadImage("a.png"));
            DisableAllB(false);
            btnNext.IsVisible = false;
            score++;
            btn1.BackgroundColor = Color.White;
            btn2.BackgroundColor = Color.White;
            btn3.BackgroundColor = Color.White;
            btn4.BackgroundColor = Color.White;
            Random r = new Random();
            // Random.Next's upper bound is exclusive, so the bomb is 1, 2, 3 or 4.
            bomb = r.Next(1, 5);
            scoreLabel.Text = "Score: " + score + " Best: "+hightscore;
            btnNext.Text = "NEXT";
        }
        private void Playing(Button btn)
        {

            // Compares the button's caption, parsed as an integer, with the bomb number, so each
            // button's Text must be its number.
            if (Convert.ToInt32(btn.Text) == bomb)
            {
                btn.BackgroundColor = Color.Red;
                Lose();
            }
            else
            {
                btn.BackgroundColor = Color.Green;
                CheckWin();
            }
        }
        private void Lose()
        {
            DisableBB(true);
            // Setting all four flags makes their sum 4, which freezes the timer and tells
            // BtnNext_Clicked that the round was lost.
            b1 = 1;b2 = 1;b3 = 1;b4 = 1;
            btnNext.Text = "AGAIN";
            title.Text = "BOMB EXPLODED 💥";
            btnNext.IsVisible = true;
            DisableAllB(true);
            bombImage.Source = ImageSource.FromFile(loadImage("dims.png"));
            // The best score is written only when beaten, then read back so the field matches the
            // stored value.
            if (score>hightscore)
            {
                Application.Current.Properties["hightscore"] = score;
            }
            if (Application.Current.Properties.ContainsKey("hightscore"))
            {
                hightscore = Convert.ToInt32(Application.Current.Properties["hightscore"]);
            }
        }
        /// <summary>
        /// The argument means "disable": it is inverted first, so DisableAllB(true) disables the
        /// four buttons and DisableAllB(false) enables them, along with any unused helps.
        /// </summary>
        private void DisableAllB(bool b)
        {
            b = !b;
            btn1.IsEnabled = b;
            btn2.IsEnabled = b;
            btn3.IsEnabled = b;
            btn4.IsEnabled = b;
            if (h1)
            {
                help1.IsEnabled = b;
            }
            if (h2)
            {
                help2.IsEnabled = b;
            }
            if (h3)
            {
                help3.IsEnabled =b;
            }
        }
        /// <summary>
        /// Same inverted meaning as DisableAllB. bc names the button to leave alone, so the pressed
        /// button stays enabled and can still raise Released.
        /// </summary>
        private void DisableAllExcep1B(string bc,bool b)
        {
            b = !b;
            if (bc != "b1")
            {
                btn1.IsEnabled = b;
            }
            if (bc!="b2")
            {
                btn2.IsEnabled = b;
            }
            if (bc!="b3")
            {
                btn3.IsEnabled = b;
            }
            if (bc!="b4")
            {
                btn4.IsEnabled = b;
            }
        }
        private void CheckWin()
        {
            // Flags are derived from colours, so a button turned green by Playing or by help2
            // counts alike.
            if (btn1.BackgroundColor==Color.Green)
            {
                b1 = 1;
            }
            if (btn2.BackgroundColor == Color.Green)
            {
                b2 = 1;
            }
            if (btn3.BackgroundColor == Color.Green)
            {
                b3 = 1;
            }
            if (btn4.BackgroundColor == Color.Green)
            {
                b4 = 1;
            }   
            // Three green buttons means every safe button is found. The title grades the time
            // left: 9 → AMAZING, 8 → PERFECT, 7 → GREAT ONE, 1–6 → GOOD JOB, and 0 (won before the
            // next tick calls Lose) → THANK GOD.
            if(b1+b2+b3+b4 >= 3)
            {
                if (sec>=9)
                {
                    title.Text = "AMAZING!";
                }
                else if(sec >= 8)
                {
                    title.Text = "PERFECT!";
                }
                else if(sec >= 7)
                {
                    title.Text = "GREAT ONE!";
                }
                else if(sec > 0)
                {
                    title.Text = "GOOD JOB!";
                }
                else if(sec == 0)
                {
                    title.Text = "THANK GOD!";
                }
                btnNext.IsVisible = true;
                DisableAllB(true);
                DisableBB(true);
            }
        }
        private void Btn4_Pressed(object sender, EventArgs e)
        {
            bombImage.Source = ImageSource.FromFile(loadImage("e.png"));
            // While a button is held, the other three are disabled, so only one move can be made
            // at a time.
            DisableAllExcep1B("b4", true);
        }
        private void Btn3_Pressed(object sender, EventArgs e)
        {
            bombImage.Source = ImageSource.FromFile(loadImage("d.png"));
            DisableAllExcep1B("b3", true);
        }
        private void Btn2_Pressed(object sender, EventArgs e)
        {
            bombImage.Source = ImageSource.FromFile(loadImage("c.png"));
            DisableAllExcep1B("b2", true);
        }
        private void Btn1_Pressed(object sender, EventArgs e)
        {
            bombImage.Source = ImageSource.FromFile(loadImage("b.png"));
            DisableAllExcep1B("b1", true);
        }
        private void Btn5_Released(object sender, EventArgs e)
        {
        }
        private void Btn4_Released(object sender, EventArgs e)
        {
            // Unlocks the buttons locked on press and restores the idle image before judging the
            // move.
            DisableAllB(false);
            bombImage.Source = ImageSource.FromFile(loadImage("a.png"));
            Playing(btn4);
        }
        private void Btn3_Released(object sender, EventArgs e)
        {
            DisableAllB(false);
            bombImage.Source = ImageSource.FromFile(loadImage("a.png"));
            Playing(btn3);
        }
        private void help3_Clicked(object sender, EventArgs e)
        {
            // Arithmetic hint: the true sum l of two random numbers from 100–998 is placed in the
            // answer slot matching the bomb number.
            int a, b,l,m,n,o;
            string t="";
            Random r = new Random();
            a = r.Next(100, 999);
            b = r.Next(100, 999);
            t =a+ " + " + b + " = 💥 👇";
            l = a + b;

            // Next(1, 3) yields 1 or 2 and picks the sign; each decoy is l shifted by 0–299. For
            // example, a=250 and b=400 give l=650, and a decoy might be 650−120=530.
            m = r.Next(1, 3);
            if (m == 1)
            {
                m = l + r.Next(0, 300);
            }
            else
            {
                m = l - r.Next(0, 300);
            }
            n = r.Next(1, 3);
            if (n == 1)
            {
                n = l + r.Next(0, 300);
            }
            else
            {
                n = l - r.Next(0, 300);
            }
            o = r.Next(1, 3);
            if (o == 1)
            {
                o = l + r.Next(0, 300);
            }
            else
            {
                o = l - r.Next(0, 300);
            }
           

            if(bomb == 1)
            {
                t = t + "\n1: " + l + "\n2: " + m + "\n3: " + n + "\n4: " + o;
            }
            if (bomb == 2)
            {
                t = t + "\n1: " + m + "\n2: " + l + "\n3: " + n + "\n4: " + o;
            }
            if (bomb == 3)
            {
                t = t + "\n1: " + n + "\n2: " + m + "\n3: " + l + "\n4: " + o;
            }
            if (bomb == 4)
            {
                t = t + "\n1: " + o + "\n2: " + m + "\n3: " + n + "\n4: " + l;
            }
            DisplayAlert("Hint", t, "Thank 😄👍");
            // help3 is single-use; clearing h3 keeps DisableAllB from re-enabling it later in the
            // game.
            help3.IsEnabled = false;
            h3 = false;
        }
        private void CheckHelpFuture(string a)
        {
            // Reveals whether the chosen number is the bomb, then DisableBB(true) hides the choice
            // panel again, so help1 gives exactly one peek.
            if (Convert.ToInt32(a)==bomb)
            {
                DisplayAlert("Future Said ", "If You Pressed [" + a + "] Bomb Would Explode 💥", "I See 😏");
            }
            else
            {
                DisplayAlert("Future Said ", "If You Pressed ["+a  +"] You Would Be Safe 👍", "Yep 🙂");
            }
            DisableBB(true);
        }
        /// <summary>
        /// Swaps the two containers: true shows helpB and hides helpBB, and false does the reverse.
        /// </summary>
        private void DisableBB(bool b)
        {
            helpBB.IsVisible = !b;
            helpB.IsVisible = b;
        }
        private void help2_Clicked(object sender, EventArgs e)
        {
            // Reveals one safe button: the lowest-numbered button that is neither the bomb nor
            // already green turns green. If all three safe buttons are already green, nothing
            // changes.
            if (bomb==1)
            {
                if (btn2.BackgroundColor != Color.Green)
                {
                    btn2.BackgroundColor = Color.Green;
                }
                else if(btn3.BackgroundColor != Color.Green)
                {
                    btn3.BackgroundColor = Color.Green;
                }
                else if(btn4.BackgroundColor != Color.Green)
                {
                    btn4.BackgroundColor = Color.Green;
                }
            }
            if (bomb == 2)
            {
                if (btn1.BackgroundColor != Color.Green)
                {
                    btn1.BackgroundColor = Color.Green;
                }
                else if (btn3.BackgroundColor != Color.Green)
                {
                    btn3.BackgroundColor = Color.Green;
                }
                else if (btn4.BackgroundColor != Color.Green)
                {
                    btn4.BackgroundColor = Color.Green;
                }
            }
            if (bomb == 3)
            {
                if (btn1.BackgroundColor != Color.Green)
                {
                    btn1.BackgroundColor = Color.Green;
                }
                else if (btn2.BackgroundColor != Color.Green)
                {
                    btn2.BackgroundColor = Color.Green;
                }
                else if (btn4.BackgroundColor != Color.Green)
                {
                    btn4.BackgroundColor = Color.Green;
                }
            }
            if (bomb == 4)
            {
                if (btn1.BackgroundColor != Color.Green)
                {
                    btn1.BackgroundColor = Color.Green;
                }
                else if (btn2.BackgroundColor != Color.Green)
                {
                    btn2.BackgroundColor = Color.Green;
                }
                else if (btn3.BackgroundColor != Color.Green)
                {
                    btn3.BackgroundColor = Color.Green;
                }
            }
            help2.IsEnabled = false;
            // CheckWin turns the new green into a flag, so this help alone can complete the round.
            CheckWin();
            h2 = false;
        }
        private void help1_Clicked(object sender, EventArgs e)
        {
            // Shows the helpBB panel, whose buttons route their captions to CheckHelpFuture.
            DisableBB(false);
            help1.IsEnabled = false;
            h1 = false;
        }
        private void helpa_Clicked(object sender, EventArgs e)
        {
            // The sender's caption is the number being asked about; helpa to helpd share this
            // path.
            CheckHelpFuture((sender as Button).Text);
        }
        private void helpb_Clicked(object sender, EventArgs e)
        {
            CheckHelpFuture((sender as Button).Text);
        }
        private void Button_Clicked_2(object sender, EventArgs e)
        {

        }
        private void facebook_Clicked(object sender, EventArgs e)
        {
            // Opens a fixed external profile page in the system browser.
            Device.OpenUri(new Uri("https://www.facebook.com/example.player"));
        }
        private void twitter_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://twitter.com/exampleplayer"));
        }
        private void github_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://github.com/exampleplayer"));
        }
        private void helpc_Clicked(object sender, EventArgs e)
        {
            CheckHelpFuture((sender as Button).Text);
        }
        private void helpd_Clicked(object sender, EventArgs e)
        {
            CheckHelpFuture((sender as Button).Text);
        }
        private void Btn2_Released(object sender, EventArgs e)
        {
            DisableAllB(false);
            bombImage.Source = ImageSource.FromFile(loadImage("a.png"));
            Playing(btn2);
        }
        private void Btn1_Released(object sender, EventArgs e)
        {
            DisableAllB(false);
            bombImage.Source = ImageSource.FromFile(loadImage("a.png"));
            Playing(btn1);
        }
        private void play(bool start)
        {
            // Shows either the result view or the gameplay view, never both.
            result.IsVisible = !start;
            gamePlay.IsVisible = start;
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
        }
        private void Button_Clicked_1(object sender, EventArgs e)
        {
        }
    }
}
