/*
 * Runs a topmost WPF window that gives voice-command feedback. It shows a status line, a progress
 * bar whose values above 5 reveal an animated gif, a help panel listing the spoken commands for
 * each AudioSupportApp, and a three-slot strip of last, current and next teeth with direction
 * arrows. show opens it at full size near a point, and the two showSmall overloads shrink it to a
 * 550x70 strip and load the gif once. Some methods queue their work on the Dispatcher with
 * BeginInvoke, but others touch controls directly and must run on the UI thread. goingRight, which
 * SetCurrentToothNumber sets, decides whether the left or the right slot holds the previous tooth,
 * and toSay, stage and aTimer feed the spoken readback in OnTimedEvent.
 */
using BLUE.Global.Abstract;
using System;
using System.IO;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfAnimatedGif;
using Brushes = System.Windows.Media.Brushes;
using File = System.IO.File;
using Timer = System.Timers.Timer;

namespace BLUE.Global.Tools
{
    /// <summary>
    /// Interaction logic for DisplayAudio.xaml
    /// </summary>
    public partial class DisplayAudio : Window
    {

        /// <summary>
        /// goingRight becomes true when SetCurrentToothNumber gets view 1 and false when it gets
        /// view 2, and setprevToothValues reads it to pick a slot. isShowing is set by show and
        /// showSmall and cleared inside hide's queued action.
        /// </summary>
        public bool goingRight = true, isShowing = false, isSmall = true;
        /// <summary>
        /// show sets this to false and both showSmall overloads set it to true.
        /// </summary>
        bool showGif = true;
        /// <summary>
        /// Guards showgif, so repeated progress updates above 5 switch the gif on only once until
        /// hidegif resets the flag.
        /// </summary>
        bool isshowingGif = false;
        /// <summary>
        /// The window's left edge sits 1050 px left of the point's right edge: for p=(100,200) and
        /// width 1200, Left = 100+1200-1050 = 250 and Top = 250. The height argument is not used in
        /// the placement.
        /// </summary>
        public void show(System.Drawing.Point p, int width, int height)
        {
                isSmall = false;
                    this.isShowing = true;
                    this.Left = p.X + width - 1050;
                    this.Top = p.Y + 50;
                    this.heycpgif.Visibility = Visibility.Hidden;
                    this.showGif = false;
                    this.Show();
        }
        /// <summary>
        /// Builds the compact strip: the detail grid is hidden, the size is 70x550, and the window
        /// sits 900 px left of p at the same height.
        /// </summary>
        public void showSmall(System.Drawing.Point p)
        {
                    isSmall = true;
                    this.detailGrid.Visibility = Visibility.Hidden;
                    this.Height = 70;
                    this.Width = 550;

                    this.Left = p.X - 900;
                    this.Top = p.Y;
                    // Each assignment replaces the one before, so row1 ends at 10 px.
                    this.row1.Height = new GridLength(15);
                    this.row1.Height = new GridLength(30);
                    this.row1.Height = new GridLength(10);
                    this.isShowing = true;

                    // The gif stays hidden here even though setImageAnime loads it. Only showgif,
                    // reached through updadateProgress, makes it visible.
                    this.heycpgif.Visibility = Visibility.Hidden;
                    showGif = true;
                    setImageAnime();
                    this.Show();
        }
        /// <summary>
        /// Loads the animated gif from the BLUE.Controls assembly resources only while heycpgif has
        /// no Source. WpfAnimatedGif then starts the animation automatically and repeats it
        /// forever.
        /// </summary>
        private void setImageAnime()
        {
            if (this.heycpgif.Source == null)
            {
                System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                image.UriSource =
                    new Uri("/BLUE.Controls;component/Resources/a.gif",
                                       UriKind.RelativeOrAbsolute);
                image.EndInit();

                ImageBehavior.SetAnimatedSource(this.heycpgif, image);
                ImageBehavior.SetAutoStart(this.heycpgif, true);
                ImageBehavior.SetRepeatBehavior(this.heycpgif, System.Windows.Media.Animation.RepeatBehavior.Forever);
            }
        }
        /// <summary>
        /// Places the strip at an offset from p: for p=(10,20) and p1=(300,0), Left = 10+300+140 =
        /// 450 and Top = 20+108 = 128. As in the other overload, row1 ends at 10 px.
        /// </summary>
        public void showSmall(System.Drawing.Point p, System.Drawing.PointF p1)
        {
            isSmall = true;
                this.detailGrid.Visibility = Visibility.Hidden;
                this.Height = 70;
                this.Width = 550;
                this.Left = p.X + p1.X + 140;
                this.Top = p.Y + 108;
                this.isShowing = true;
                this.row1.Height = new GridLength(20);
                this.row1.Height = new GridLength(45);
                this.row1.Height = new GridLength(10);
                this.heycpgif.Visibility = Visibility.Hidden;
                setImageAnime();
                showGif = true;
                this.Show();
        }
        /// <summary>
        /// setText("") also hides the gif and clears the help panel. The window hide and the
        /// isShowing reset are queued on the Dispatcher, so they take effect after any UI work
        /// already queued.
        /// </summary>
        public void hide()
        {
            this.setText("");
            this.Dispatcher.BeginInvoke(new Action(() => { isShowing = false; this.Hide(); }), null);
        }
        private enum direction
        {
            right, left, down, up
        }
        /// <summary>
        /// Topmost keeps the feedback window above the application windows. The arrow element
        /// starts hidden.
        /// </summary>
        public DisplayAudio()
        {
            InitializeComponent();
            this.Topmost = true;
            arrow.Visibility = Visibility.Hidden;
            this.Topmost = true;
        }
        /// <summary>
        /// Writes progress.Value directly, so callers must be on the UI thread. Only values greater
        /// than 5 call showgif: 6 shows the gif, 5 does not.
        /// </summary>
        public void updadateProgress(int iValue)
        {
            progress.Value = iValue;
            if (iValue > 5)
            {
                this.showgif();
            }
        }
        /// <summary>
        /// The visibility check and the flag change both run inside the queued action, so calls
        /// from any thread switch the gif on once.
        /// </summary>
        public void showgif()
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                if (isshowingGif == false)
                {
                    heycpgif.Visibility = Visibility.Visible;
                    isshowingGif = true;
                }
                
            }), null);
        }
        /// <summary>
        /// Resetting isshowingGif lets the next showgif display the gif again.
        /// </summary>
        public void hidegif()
        {
            this.Dispatcher.BeginInvoke(new Action(() => { heycpgif.Visibility = Visibility.Hidden; isshowingGif = false; }), null);
        }
        /// <summary>
        /// Runs InitializeComponent and sets Topmost.
        /// </summary>
        public DisplayAudio(System.Drawing.Point iPoint)
        {
            InitializeComponent();
            this.Topmost = true;
        }
        /// <summary>
        /// The colour is applied asynchronously. setText and addText later set the text back to
        /// white.
        /// </summary>
        public void Settextcolor(Brush iB)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { txt2.Foreground = iB; }), null);
        }
        int stage = 0;
        Timer aTimer;
        /// <summary>
        /// Empties the help document and shrinks the window back to the strip height. setText calls
        /// this, so showing any new status text closes the help.
        /// </summary>
        public void stophelp()
        {
            helptext.Document.Blocks.Clear();
            this.Height = 70;
        }
        /// <summary>
        /// Builds one paragraph and puts it in place of the help text. The paragraph has the shared
        /// main-menu list, then the commands for the given module, then the common stop and logout
        /// lines. The window grows to 900x550 so the text fits. exray and imageadpro share one
        /// list, and any value without its own case gets a single no-support line.
        /// </summary>
        public void gethelp(AudioSupportApp type)
        {

            this.Height = 900;
            this.Width = 550;
            this.helptext.Document.Blocks.Clear();
            Paragraph para = new Paragraph();
            para.Margin = new Thickness(5, 10, 5, 0);
            BrushConverter bc = new BrushConverter();
            para.Foreground = (Brush)bc.ConvertFromString("#e1e1e1e1");
            para.Inlines.Add(new Bold(new Run("Main menu: \n")));
            para.Inlines.Add(new Italic(new Run("images(audio)\t\tcharting(audio)\n" +
                "home\t\t\tdocument(audio)\n" +
                "note\t\t\ttreatment plan(audio)\n" +
                "stop\t\t\thome\n" +
                "chairside\t\t\tschedul\n" +
                "history\n\n")));
            // The font size is set on the paragraph, so it covers the inlines added before this
            // line as well as those added after.
            para.FontSize = 18;
            switch (type)
            {
                case AudioSupportApp.exray:
                case AudioSupportApp.imageadpro:
                    para.Inlines.Add(new Bold(new Run("open <#> \n" +
                    "goto <#> \n" +
                    "image <#>: " +
                    ""))); para.Inlines.Add(new Run(" will perform an on click event on the item \n"));
                    para.Inlines.Add(new Bold(new Run("page <#> : "))); para.Inlines.Add(new Run(" will go that page and minimizes image view \n"));
                    para.Inlines.Add(new Bold(new Run("zoomin: "))); para.Inlines.Add(new Run(" will zoomin image \n"));
                    para.Inlines.Add(new Bold(new Run("zoomout: "))); para.Inlines.Add(new Run(" will zoom out image \n"));
                    para.Inlines.Add(new Bold(new Run("left: \n")));
                    para.Inlines.Add(new Bold(new Run("right: \n")));
                    para.Inlines.Add(new Bold(new Run("up: \n")));
                    para.Inlines.Add(new Bold(new Run("down: \n")));

                    break;
                    
                case AudioSupportApp.hxupshot:
                    para.Inlines.Add(new Bold(new Run("To Open menu: ")));
                    para.Inlines.Add(new Run("read out menu name\n"));
                    para.Inlines.Add(new Bold(new Run("command <#>: ")));
                    para.Inlines.Add(new Run("Select the tool; command 12\n"));
                    para.Inlines.Add(new Bold(new Run("Use a tool:")));
                    para.Inlines.Add(new Run("After selection has occurred, tool will apply to tooth number(Eighteen)\n"));
                    para.Inlines.Add(new Bold(new Run("Removing a Tool:")));
                    para.Inlines.Add(new Run("Removes tools (Remove Nobel ID, PAUSE, Twenty-Two)* *Must use tool names\n"));
                    para.Inlines.Add(new Bold(new Run("Remove Enamel: ")));
                    para.Inlines.Add(new Run("Removes enamel from tooth (Remove Enamel, PAUSE, Forty-Five)\n"));
                    para.Inlines.Add(new Bold(new Run("Open Mouth with Side:")));
                    para.Inlines.Add(new Run("Opens mouth with general and arch view. (Open Mouth with Side)\n"));
                    para.Inlines.Add(new Bold(new Run("Open Mouth Only:")));
                    para.Inlines.Add(new Run("Opens mouth with only arch view. (Open Mouth Only)\n"));
                    para.Inlines.Add(new Bold(new Run("Side Only: ")));
                    para.Inlines.Add(new Run("Opens mouth in General View only.\n"));
                    para.Inlines.Add(new Bold(new Run("Zoom:")));
                    para.Inlines.Add(new Run("Zooms in and out. (Zoom 5) **Increase or decrease number for larger or smaller zoom.\n"));
                    break;
                case AudioSupportApp.perio:
                    para.Inlines.Add(new Bold(new Run("Facial or palatal <tooth number>: ")));
                    para.Inlines.Add(new Bold(new Run("lingual or buccal <tooth number>: ")));
                    para.Inlines.Add(new Run("go to  tooth\n"));
                    para.Inlines.Add(new Bold(new Run("Probe or Recession: ")));
                    para.Inlines.Add(new Run("move to line\n"));
                    para.Inlines.Add(new Bold(new Run("next: ")));
                    para.Inlines.Add(new Run("moves forward\n"));
                    para.Inlines.Add(new Bold(new Run("back: ")));
                    para.Inlines.Add(new Run("moves back\n"));
                    para.Inlines.Add(new Bold(new Run("<#> :")));
                    para.Inlines.Add(new Run("sets the value of the active box\n"));
                    para.Inlines.Add(new Bold(new Run("bleed :")));
                    para.Inlines.Add(new Run("Sets bleeding for current position. (Bleed)\n"));
                    para.Inlines.Add(new Bold(new Run("Bleeding :")));
                    para.Inlines.Add(new Run("Sets bleeding for the entire tooth number (Bleeding)\n"));
                    para.Inlines.Add(new Bold(new Run("Not Bleeding :")));
                    para.Inlines.Add(new Run("Reverses bleeding for current position (Not Bleeding)\n"));
                    break;
                case AudioSupportApp.chapcp:
                    para.Inlines.Add(new Bold(new Run("Perio: ")));
                    para.Inlines.Add(new Run("opens perio tab\n"));
                     para.Inlines.Add(new Bold(new Run("side View: ")));
                    para.Inlines.Add(new Run("opens Side View\n"));
                    break;
                default:
                    para.Inlines.Add(new Bold(new Run("There is no support for audio in this module")));
                    break;
            }
            // These closing lines are added for every module, the no-support case included.
            para.Inlines.Add(new Bold(new Run("\n\n\nStop, quit: ")));
            para.Inlines.Add(new Run("will end audio, turn it back on by saying hey cp\n"));
            para.Inlines.Add(new Bold(new Run("\nlogout: ")));
            para.Inlines.Add(new Run("log out\n"));


            // The help document keeps only this paragraph, because Blocks was cleared at the
            // start.
            this.helptext.Document.Blocks.Add(para);
        }
        /// <summary>
        /// First tries the update directly on the calling thread. If that throws, for example
        /// because the call came from a thread that does not own the window, the same four steps
        /// are queued on the Dispatcher instead.
        /// </summary>
        public void setText(string iVal)
        {
            try
            {
                txt2.Foreground = Brushes.White;
                txt2.Text = iVal;
                hidegif();
                stophelp();
            } catch (Exception)
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.txt2.Foreground = Brushes.White;
                    this.txt2.Text = iVal;
                    this.hidegif();
                    this.stophelp();
                }), null);
            }
        }
        /// <summary>
        /// Appends after a space with no separator check: text "open" followed by addText("3")
        /// gives "open 3". It accesses txt2 directly.
        /// </summary>
        public void addText(string iVal)
        {
            txt2.Foreground = Brushes.White;
            txt2.Text = txt2.Text + " " + iVal;
        }
        public void setTopMost(bool top)
        {
            this.Topmost = top;
        }
        /// <summary>
        /// Clears the error text on the UI thread through YourMethod.
        /// </summary>
        public void startV()
        {
            this.Dispatcher.BeginInvoke(new Action(() => { YourMethod(); }), null);
        }
        /// <summary>
        /// SetCurrentToothNumber fills this with the tooth and the full view name for speech, and
        /// OnTimedEvent's stage 0 reads it aloud.
        /// </summary>
        string toSay = "";
        /// <summary>
        /// Stays -2 until SetCurrentToothNumber receives view 1 or 2.
        /// </summary>
        int thisMView = -2;
        private void YourMethod()
        {
            err.Text = "";
        }
        public void setProgress(int value)
        {
        }
        bool videoShowing = false;
        /// <summary>
        /// Stops the Video element asynchronously and clears videoShowing.
        /// </summary>
        public void stopV()
        {
            this.Dispatcher.BeginInvoke(new Action(() => { videoShowing = false;  this.Video.Stop(); }), null);
        }
        /// <summary>
        /// Plays the video with the sound muted.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Video.IsMuted = true;
            this.Video.Play();
        }
        


        private void closethis_Click(object sender, MouseEventArgs e)
        {
            this.hide();
        }

        /// <summary>
        /// DragMove is called only while the left button is held, which lets the user drag the
        /// window anywhere on the screen.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        /// <summary>
        /// Both tooth ranges, 1–16 and 17–32, map the same way: "facial" gives right, "lingual"
        /// gives left, and any other surface gives down. A tooth number outside 1–32 also gives
        /// down. The comparison is case-sensitive, so "Facial" gives down.
        /// </summary>
        direction getDirection(int tNmber,string iMouth)
        {
            switch (tNmber)
            {

                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                    if (iMouth == "facial") return direction.right;
                    else if (iMouth == "lingual") return direction.left;
                    else return direction.down;
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                case 28:
                case 29:
                case 30:
                case 31:
                case 32:
                    if (iMouth == "facial") return direction.right;
                    else if (iMouth == "lingual") return direction.left;
                    else return direction.down;

            }
            return direction.down;
        }
        /// <summary>
        /// Creates a new synthesizer on each call and speaks synchronously, so the calling thread
        /// blocks until the phrase is finished. Volume is set to full and rate to the middle of its
        /// range.
        /// </summary>
        static void readBack(string iToSay)
        {
            SpeechSynthesizer synthesizer = new SpeechSynthesizer();
            synthesizer.Volume = 100;  // 0...100
            synthesizer.Rate = 0;     // -10...10

            // Synchronous
            synthesizer.Speak(iToSay);

        }
        /// <summary>
        /// Each tick moves one stage: stage 0 speaks toSay, stage 1 speaks "are you there?", and
        /// stage 2 resets to 0 and stops aTimer. A full cycle therefore takes three ticks.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            switch (stage)
            {
                case 0:

                    readBack(this.toSay);
                    this.stage++;

                    break;
                case 1:
                    readBack("are you there?");
                    this.stage++;
                    break;
                case 2:
                    this.stage = 0;
                    this.aTimer.Stop();
                    break;
            }
        }
        /// <summary>
        /// Fills the next-tooth slot for the current direction after removing every 'Q' and 'T'
        /// from Text; for example, "T14" with view string "F" becomes "14 F". In view 1, teeth 1
        /// and 25 show a vertical arrow and write to slot 1, and other teeth write to slot 3. In
        /// view 2, teeth 9 and 17 show a vertical arrow and write to slot 3, and other teeth write
        /// to slot 1. Any view other than 1 or 2 changes nothing.
        /// </summary>
        public void SetnextToothNumber(string Text, int iMview,int toothNum, string values, string iViewString)
        {
            if (iMview == 1)
            {
                if (toothNum == 1)
                {
                    arrowd3.Visibility = Visibility.Visible;
                    arrowd3.Text = "⭫";
                    this.Toothnum1.Text = Text.Replace("Q", "").Replace("T", "") + " " + iViewString;
                    this.ToothnumVal1.Text = values;
                }
                else if (toothNum == 25)
                {
                    arrowd1.Visibility = Visibility.Visible;
                    arrowd1.Text = "⭭";
                    this.Toothnum1.Text = Text.Replace("Q", "").Replace("T", "") + " " + iViewString;
                    this.ToothnumVal1.Text = values;
                }

                else
                {
                    arrowd3.Visibility = Visibility.Hidden;
                    arrow3.Text = "⤑";
                    this.Toothnum3.Text = Text.Replace("Q", "").Replace("T", "") + " " + iViewString;
                    this.ToothnumVal3.Text = values;
                }

            }
            else if (iMview == 2)
            {
                if (toothNum == 9)
                {
                    arrowd3.Visibility = Visibility.Visible;
                    arrowd3.Text = "⭭";
                    this.Toothnum3.Text = Text.Replace("Q", "").Replace("T", "") + " " + iViewString;
                    this.ToothnumVal3.Text = values;
                }
                else if (toothNum == 17)
                {

                    arrowd3.Visibility = Visibility.Visible;
                    arrowd3.Text = "⭫";
                    this.Toothnum3.Text = Text.Replace("Q", "").Replace("T", "") + " " + iViewString;
                    this.ToothnumVal3.Text = values;
                }
                else
                {
                    arrowd1.Visibility = Visibility.Hidden;
                    arrow1.Text = "⬸";
                    this.Toothnum1.Text = Text.Replace("Q", "").Replace("T", "") + " " + iViewString;
                    this.ToothnumVal1.Text = values;
                }
            }
        }
        /// <summary>
        /// Starts by hiding the side arrows that SetnextToothNumber may have shown. When the
        /// direction flips, the side slot's contents are copied across so the tooth just left stays
        /// under "Last Tooth": going from view 1 to view 2 copies slot 1 into slot 3. A view other
        /// than 1 or 2 returns after hiding the arrows and leaves toSay and thisMView unchanged.
        /// </summary>
        public void SetCurrentToothNumber(string Text, int iMview, string iViewString, string iViewStrFull)
        {
            arrow1.Visibility = Visibility.Hidden;
            arrowd1.Visibility = Visibility.Hidden;
            arrowd3.Visibility = Visibility.Hidden;
            if (iMview == 1)
            {
                if (goingRight == false)
                {
                    Toothnum1.Text = Toothnum3.Text;
                    ToothnumVal1.Text = ToothnumVal3.Text;
                }
                goingRight = true;
                info1.Text = "Last Tooth";
                info3.Text = "Next Tooth";
                arrow2.Text = "🡺";
                arrow.Text = "🢂";
            }
            else if (iMview == 2)
            {

                if (goingRight == true)
                {
                    Toothnum3.Text = Toothnum1.Text;
                    ToothnumVal3.Text = ToothnumVal1.Text;
                }
                goingRight = false;
                info3.Text = "Last Tooth";
                info1.Text = "Next Tooth";

                arrow2.Text = "🡸";
                arrow.Text = "🢀";

            }
            else
            {
                return;
            }
            // The screen shows the short view string after a space, while toSay uses a comma and
            // the full view name so the spoken phrase pauses between them.
            string iSay = Text.Replace("Q", "").Replace("T", "") + " " + iViewString;
            this.toSay = Text.Replace("Q", "").Replace("T", "") + ", " + iViewStrFull;
            thisMView = iMview;
            this.Toothnum2.Text = iSay;

        }
        /// <summary>
        /// Puts the previous tooth in slot 1 for view 1 and in slot 3 for view 2, using the same
        /// arrows as SetCurrentToothNumber.
        /// </summary>
        public void SetprevToothNumber(string Text, int iMview, string values, string iViewString)
        {
            if (iMview == 1)
            {
                this.Toothnum1.Text = Text.Replace("Q", "").Replace("T", "") + " " + iViewString;
                this.ToothnumVal1.Text = values;
                arrow2.Text = "🡺";
                arrow.Text = "🢂";
            }
            else if (iMview == 2)
            {
                this.Toothnum3.Text = Text.Replace("Q", "").Replace("T", "") + " " + iViewString;

                arrow2.Text = "🡸";
                arrow.Text = "🢀";
                this.ToothnumVal3.Text = values;
            }
        }
        /// <summary>
        /// The slot is chosen by goingRight rather than by a view argument. setnextToothValues
        /// below always writes to slot 3, whatever the direction.
        /// </summary>
        public void setprevToothValues(string s)
        {
            if (goingRight) this.ToothnumVal1.Text = s; else this.ToothnumVal3.Text = s;
        }
        public void setnextToothValues(string s)
        {
            this.ToothnumVal3.Text = s;
        }
        public void setCurrentToothValues(string s)
        {
            this.ToothnumVal2.Text = s;
        }
        /// <summary>
        /// err is always overwritten. Only text that is not blank also replaces the main line,
        /// shown in red; null or whitespace just clears err.
        /// </summary>
        public void Seterr(string Text)
        {
            err.Text = Text;
            if (Text != null && Text.Trim().Length > 0)
            {
                this.txt2.Text = Text;
                this.txt2.Foreground = Brushes.Red;
            }
        }
        public void SetLastToothNumber(string Text)
        {
        }
        public void setLAstToothValues(string s)
        {
        }
        public void ActiveFace(string Text)
        {
            actionTxt2.Text = Text;
        }
        public void ActiveLink(string Text)
        {
            actionTxt.Text = Text;
        }
        public void SetTitle2(string Text)
        {
        }
        public void SetTitle3(string Text)
        {
        }
        public void init()
        {
        }
        /// <summary>
        /// Toggles the command row between 15 and 220 px. Any height other than exactly 15
        /// collapses it to 15.
        /// </summary>
        private void showhidecmds()
        {
            if (this.rowx.Height.Value == 15)
            {
                this.rowx.Height = new GridLength(220);
            }
            else
            {
                this.rowx.Height = new GridLength(15);
            }
        }
        /// <summary>
        /// The button's only effect is to toggle the command row through showhidecmds.
        /// </summary>
        private void moreInfo1_Click(object sender, RoutedEventArgs e)
        {
            this.showhidecmds();
        }

        private void moreInfo2_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Closing from this button goes through hide, so the text, gif and help are cleared before
        /// the window hides.
        /// </summary>
        private void close_Click(object sender, RoutedEventArgs e)
        {

            this.hide();
        }
    }
}
