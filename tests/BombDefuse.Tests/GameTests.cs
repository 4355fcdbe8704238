using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace BombDefuse.Tests
{
    /// <summary>
    /// Each test plays the real MainPage in App on the stand-in phone, in a folder of its own. The
    /// game clock only moves where a test calls Tick.
    /// </summary>
    public class GameTests : IDisposable
    {
        /// <summary>
        /// Holds Properties.xml. A fresh directory keeps one test's saved best score out of every
        /// other test.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly StringWriter screen = new StringWriter();
        Phone phone;

        public GameTests()
        {
            // Constructing the phone already starts the app, so each test begins on the first
            // round without typing anything.
            phone = new Phone(folder, screen);
        }

        public void Dispose()
        {
            // Deleting recursively also removes Properties.xml written when the app closed.
            Directory.Delete(folder, true);
        }

        T Find<T>(string name) where T : Element => phone.App.MainPage.FindByName<T>(name);

        string Text(string name) => Find<Label>(name).Text;

        Button Btn(int number) => Find<Button>("btn" + number);

        string Picture => ((FileImageSource)Find<Image>("bombImage").Source).File;

        /// <summary>
        /// GetField returns null if the field is renamed, so every test using Bomb or Safe then
        /// fails with a NullReferenceException. The field is read fresh on each call, so after
        /// btnNext it gives the new round's bomb.
        /// </summary>
        int Bomb => (int)typeof(MainPage).GetField("bomb", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone.App.MainPage);

        /// <summary>
        /// The safe wires come in ascending order, so with bomb 3 this is {1, 2, 4} and Safe[0] is
        /// 1.
        /// </summary>
        int[] Safe => new[] { 1, 2, 3, 4 }.Where(n => n != Bomb).ToArray();

        void Tap(string name) => phone.Type("tap " + name);

        /// <summary>
        /// Taps every safe wire and never the bomb, which is how each test here wins a round.
        /// </summary>
        void WinRound()
        {
            foreach (var n in Safe)
            {
                Tap("btn" + n);
            }
        }

        [Fact]
        public void StartShowsAFreshRound()
        {
            // An empty line changes nothing and only reprints the screen. The help1 text is left
            // unchecked after its opening bracket.
            phone.Type("");
            var shown = screen.ToString();
            Assert.StartsWith("DEFUSE THE BOMB!\nRemaining Time: 00:09\n[sp/a.png]\nYour choices:\nbtn1 (1)\nbtn2 (2)\nbtn3 (3)\nbtn4 (4)\nScore: 0 Best: 0\nhelp1 (", shown);
            // help2 and help3 show their colour as hex because the phone names only white, red and
            // green.
            Assert.Contains("help2 (✅ Safe Detector) #FF5A595B\nhelp3 (💣 Bomb detector) #FF5A595B\nfacebook (sp/faba.png)", shown);
            // Hidden elements are skipped when the screen is printed, so a hidden next button
            // leaves no line.
            Assert.DoesNotContain("btnNext", shown);
        }

        [Fact]
        public void ClockRunsOutThenAgainRestartsTheWholeGame()
        {
            WinRound();
            // The first round is won so that a score of 1 exists to become the best later.
            Tap("btnNext");
            phone.Tick();
            Assert.Equal("Remaining Time: 00:08", Text("time"));
            // Nine ticks in all still leave the round running. The tenth tick below is the one
            // that explodes the bomb.
            for (int i = 0; i < 8; i++)
            {
                phone.Tick();
            }
            Assert.Equal("DEFUSE THE BOMB!", Text("title"));
            phone.Tick();
            Assert.Equal("BOMB EXPLODED 💥", Text("title"));
            Assert.False(Btn(Safe[0]).IsEnabled);
            Tap("btnNext");
            // Again resets the score to 0 but keeps the best of 1 earned before the explosion.
            Assert.Equal("Score: 0 Best: 1", Text("scoreLabel"));
            Assert.Equal("Remaining Time: 00:09", Text("time"));
        }

        [Fact]
        public void ChoosingAWireShowsItsPictureThenGreenWhenSafeAndRedForTheBomb()
        {
            var safe = Safe[0];
            // The wire is pressed but not released. Its picture is "bcde"[n-1], so wire 2 shows
            // sp/c.png.
            phone.Type("press btn" + safe);
            Assert.Equal("sp/" + "bcde"[safe - 1] + ".png", Picture);
            Assert.All(new[] { 1, 2, 3, 4 }, n => Assert.Equal(n == safe, Btn(n).IsEnabled));
            phone.Type("release btn" + safe);
            Assert.Equal(Color.Green, Btn(safe).BackgroundColor);
            Assert.Equal("sp/a.png", Picture);
            Tap("btn" + Bomb);
            Assert.Equal(Color.Red, Btn(Bomb).BackgroundColor);
            Assert.Equal("BOMB EXPLODED 💥", Text("title"));
            Assert.Equal("sp/dims.png", Picture);
            Assert.True(Find<Button>("btnNext").IsVisible);
            Assert.Equal("AGAIN", Find<Button>("btnNext").Text);
            Assert.All(new[] { "btn1", "btn2", "btn3", "btn4", "help1", "help2", "help3" }, name => Assert.False(Find<Button>(name).IsEnabled));
        }

        [Fact]
        public void WinningStopsTheClockAndNextKeepsScoreAndUsedHint()
        {
            // help3 opens an alert, and the empty line then answers it as false.
            Tap("help3");
            phone.Type("");
            WinRound();
            Assert.Equal("AMAZING!", Text("title"));
            // After a win a tick leaves the clock at 00:09.
            phone.Tick();
            Assert.Equal("Remaining Time: 00:09", Text("time"));
            Assert.False(Find<Button>("help1").IsEnabled);
            Tap("btnNext");
            Assert.Equal("Score: 1 Best: 0", Text("scoreLabel"));
            // Safe is read after Next, so it refers to the new round's bomb.
            Assert.Equal(Color.White, Btn(Safe[0]).BackgroundColor);
            Assert.True(Find<Button>("help1").IsEnabled);
            // The hint used in the won round stays spent, while help1 comes back.
            Assert.False(Find<Button>("help3").IsEnabled);
            Assert.False(Find<Button>("btnNext").IsVisible);
        }

        [Fact]
        public void AgainAfterTheBombBringsEveryHintBack()
        {
            // Both detectors are spent here, and the empty line closes the alert help3 opened.
            Tap("help2");
            Tap("help3");
            phone.Type("");
            Tap("btn" + Bomb);
            Tap("btnNext");
            Assert.Equal("DEFUSE THE BOMB!", Text("title"));
            Assert.All(new[] { "btn1", "btn2", "btn3", "btn4", "help1", "help2", "help3" }, name => Assert.True(Find<Button>(name).IsEnabled));
            Assert.All(new[] { 1, 2, 3, 4 }, n => Assert.Equal(Color.White, Btn(n).BackgroundColor));
        }

        [Fact]
        public void BestScoreIsStoredOnlyWhenHigherAndSurvivesARestart()
        {
            WinRound();
            Tap("btnNext");
            // Losing with score 0 does not lower the stored best of 1.
            Tap("btn" + Bomb);
            Tap("btnNext");
            Assert.Equal("Score: 0 Best: 1", Text("scoreLabel"));
            Tap("btn" + Bomb);
            // Quitting sends Sleep. The new phone on the same folder must then read the best score
            // back from Properties.xml.
            phone.Type("quit");
            phone = new Phone(folder, screen);
            Assert.Equal("Score: 0 Best: 1", Text("scoreLabel"));
        }

        [Fact]
        public void SeeTheFutureTellsWhetherTheChosenButtonWouldExplode()
        {
            Tap("help1");
            Assert.False(Find<StackLayout>("helpB").IsVisible);
            // Hint buttons are lettered by wire, so bomb 2 means tapping helpb.
            Tap("help" + "abcd"[Bomb - 1]);
            Assert.Equal("If You Pressed [" + Bomb + "] Bomb Would Explode 💥", phone.Alert.Message);
            phone.Type("I See 😏");
            Assert.True(Find<StackLayout>("helpB").IsVisible);
            Assert.False(Find<StackLayout>("helpBB").IsVisible);
            // The second round below has a new bomb, so Safe[0] is recomputed for it.
            Tap("btn" + Bomb);
            Tap("btnNext");
            Tap("help1");
            Tap("help" + "abcd"[Safe[0] - 1]);
            Assert.Equal("If You Pressed [" + Safe[0] + "] You Would Be Safe 👍", phone.Alert.Message);
        }

        [Fact]
        public void SafeDetectorSkipsGreenButtonsNeverTheBombAndCanWin()
        {
            // With bomb 3, tapping wire 1 and then help2 should turn wire 2 green and leave wire 4
            // white.
            Tap("btn" + Safe[0]);
            Tap("help2");
            Assert.Equal(Color.Green, Btn(Safe[1]).BackgroundColor);
            Assert.Equal(Color.White, Btn(Safe[2]).BackgroundColor);
            Assert.Equal("DEFUSE THE BOMB!", Text("title"));
            Tap("btn" + Bomb);
            Tap("btnNext");
            // Once two safe wires are green, help2 greens the last one, which wins the round while
            // the bomb stays white.
            Tap("btn" + Safe[0]);
            Tap("btn" + Safe[1]);
            Tap("help2");
            Assert.Equal(Color.White, Btn(Bomb).BackgroundColor);
            Assert.Equal("AMAZING!", Text("title"));
        }

        [Fact]
        public void BombDetectorPutsTheTrueSumAtTheBombsPlace()
        {
            Tap("help3");
            var lines = phone.Alert.Message.Split('\n');
            var sum = lines[0].Split(' ');
            Assert.Equal(Bomb + ": " + (int.Parse(sum[0]) + int.Parse(sum[2])), lines[Bomb]);
        }

        [Fact]
        public void BackAsksAndOnlyYesClosesTheGame()
        {
            phone.Type("back");
            Assert.Equal("Do you really want to exit?", phone.Alert.Message);
            // "No" answers false and the clock keeps running. "Yes" must close the app and leave
            // Properties.xml saved.
            phone.Type("No");
            phone.Tick();
            Assert.Equal("Remaining Time: 00:08", Text("time"));
            Assert.False(phone.Closed);
            phone.Type("back");
            phone.Type("Yes");
            Assert.True(phone.Closed);
            Assert.True(File.Exists(Path.Combine(folder, "Properties.xml")));
        }

        [Fact]
        public void SocialButtonsOpenTheirPages()
        {
            Tap("facebook");
            Tap("twitter");
            Tap("github");
            // Each check matches the line the phone prints when a page would open.
            Assert.Contains("opens https://www.facebook.com/example.player", screen.ToString());
            Assert.Contains("opens https://twitter.com/exampleplayer", screen.ToString());
            Assert.Contains("opens https://github.com/exampleplayer", screen.ToString());
        }

        [Fact]
        public void WinTitleDependsOnTheSecondsLeft()
        {
            // Each pair gives the ticks taken before winning and the title expected for that
            // round. Next restarts the clock at 00:09, so ticks count per round. Nine ticks (00:00
            // left) is the last second at which a win still counts.
            foreach (var (ticks, title) in new[] { (0, "AMAZING!"), (1, "PERFECT!"), (2, "GREAT ONE!"), (3, "GOOD JOB!"), (8, "GOOD JOB!"), (9, "THANK GOD!") })
            {
                for (int i = 0; i < ticks; i++)
                {
                    phone.Tick();
                }
                WinRound();
                Assert.Equal(title, Text("title"));
                Tap("btnNext");
            }
        }
    }
}
