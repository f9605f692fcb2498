/*
 * Draws an animated ripple of concentric rings around a screen point, in a small borderless window
 * that stays on top and does not take focus, then closes itself. The static Show builds a Blink,
 * overrides only the settings given with positive or non-null values, and calls Start. Start sizes
 * and centres the window on Center, picks the starting radius from Direction and starts an 18 ms
 * timer. Each tick updates the shared state _radius and num and calls Refresh, and Blink_Paint
 * draws num rings starting at _radius. When every ring has faded, Repeat is counted down and the
 * form closes at zero.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace PRIRONOR.Shared
{
    public class Blink : Form
    {
        //各設定の初期値を設定
        public static int DefaultRepeat = 1;
        public static Blink.BlinkDirection DefaultDirection = Blink.BlinkDirection.In;
        public static int DefaultInnerRadius = 28;
        public static int DefaultOuterRadius = 60;
        public static Color DefaultBlinkColor = Color.FromArgb(255, 70, 70, 70);
        public static int DefaultBlinkSteps = 8;

        /// <summary>
        /// Zero, negative or null arguments keep the defaults, so Show(p, steps: 4) changes only
        /// the step size. The form is not returned and closes itself when its repeats run out.
        /// </summary>
        public static void Show(Point center, int repeat = 0, Blink.BlinkDirection? direction = null, int innerRadius = 0, int outerRadius = 0, Color? color = null, int steps = 0)
        {
            Blink blink = new Blink();
            blink.Center = center;
            if (direction != null) blink.Direction = (Blink.BlinkDirection)direction;

            if (repeat > 0) blink.Repeat = repeat;
            if (innerRadius > 0) blink.InnerRadius = innerRadius;
            if (outerRadius > 0) blink.OuterRadius = outerRadius;
            if (color != null) blink.BlinkColor = (Color)color;
            if (steps > 0) blink.BlinkSteps = steps;
            blink.Start();
        }
        //変形回数
        private int _repeat = Blink.DefaultRepeat;
        //拡大か縮小か
        private BlinkDirection _direction = Blink.DefaultDirection;
        //中心からの半径(初め)
        private int _innerRadius = Blink.DefaultInnerRadius;
        //中心からの半径(終り)
        private int _outerRadius = Blink.DefaultOuterRadius;
        //波紋の色
        private Color _blinkColor = Blink.DefaultBlinkColor;
        //変化するステップ数
        private int _blinkSteps = Blink.DefaultBlinkSteps;
        //変形用のタイマー
        private Timer timer = null;
        //波紋の個数
        private int num = 0;
        //最大波紋の個数
        private int maxNum = 6;
        //半径
        private int _radius = 0;

        /// <summary>
        /// Owns the timer created in Start, so Dispose releases the timer along with the form.
        /// InitializeComponent creates it, which must happen before Start runs.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Blink()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.BackColor = Color.White;
            // With BackColor equal to TransparencyKey the background is see-through, so only the
            // drawn rings are visible.
            this.TransparencyKey = Color.White;
            this.Width = 200;
            this.Height = 200;
        }

        //中心の座標
        public Point Center { get; set; }

        //指定された変形回数
        public int Repeat
        {
            get { return this._repeat; }
            set { this._repeat = value; }
        }

        //変形の方向
        public BlinkDirection Direction
        {
            get { return this._direction; }
            set { this._direction = value; }
        }

        //初めの半径
        public int InnerRadius
        {
            get { return this._innerRadius; }
            set { this._innerRadius = value; }
        }

        //終りの半径
        public int OuterRadius
        {
            get { return this._outerRadius; }
            set { this._outerRadius = value; }
        }

        //波紋の色
        public Color BlinkColor
        {
            get { return this._blinkColor; }
            set { this._blinkColor = value; }
        }

        //変化するステップ数
        public int BlinkSteps
        {
            get { return this._blinkSteps; }
            set { this._blinkSteps = value; }
        }

        /// <summary>
        /// Call this after setting the properties, because size, position and starting radius are
        /// computed from them here. With the defaults the window is 140x140 (60*2+20), with its
        /// corner 70 pixels up and left of Center.
        /// </summary>
        public void Start()
        {
            //ウィンドウのサイズと位置を決定
            this.Width = this.Height = this.OuterRadius * 2 + 20;
            this.Left = this.Center.X - this.Width / 2;
            this.Top = this.Center.Y - this.Height / 2;

            //変形の方向が外部に向かっている場合
            if (this.Direction == BlinkDirection.Out)
                this._radius = this.InnerRadius;
            else
                this._radius = this.OuterRadius;

            this.Show();
            // Height is set to Width again after showing, so the window stays square. Blink_Paint
            // uses Width/2 for both centre coordinates.
            this.Height = this.Width;

            //タイマーを初期化し、動作させる
            this.timer = new Timer(this.components);
            // Fires on the UI thread, and each tick advances the animation by one step.
            this.timer.Interval = 18;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.timer.Enabled = true;
        }

        //タイマー
        private void timer_Tick(object sender, EventArgs e)
        {
            //変形の方向が外部に向かっている場合
            if (this.Direction == BlinkDirection.Out)
            {
                //波紋の数が最大数に達していない場合
                if (this._radius == this.InnerRadius && this.num < this.maxNum)
                {
                    // Fill phase: while _radius still equals InnerRadius, one ring is added per
                    // tick until there are maxNum (6).
                    this.num++;
                    this.Refresh();
                }
                //波紋の数が最大数に達し、終りに近づくにつれて波紋の数が減る場合
                else if (this._radius > OuterRadius && this.num > 0)
                {
                    // Fade phase: past OuterRadius each tick moves the set and drops a ring, so
                    // from 68 it goes to 76 with 5 rings and ends at 116 with none. This test
                    // comes before the travel test so that a full set past the edge fades instead
                    // of moving on forever.
                    this._radius += this.BlinkSteps;
                    this.num--;
                    this.Refresh();
                }
                //波紋の数が最大数に達し、終りに近づくにつれて波紋の数が減らない場合
                else if (this._radius >= this.InnerRadius && this.num == this.maxNum)
                {
                    // Travel phase: the full set moves outward; with inner 28, outer 60 and step 8
                    // the radius goes 36, 44, 52, 60, 68.
                    this._radius += this.BlinkSteps;
                    this.Refresh();
                }
                //波紋が消えた場合
                else if (this.num == 0)
                {
                    // Reached once every ring has faded. The default Repeat of 1 closes the form
                    // after the first run.
                    this.Repeat--;
                    //指定された回数を達した場合
                    if (this.Repeat == 0)
                    {
                        this.timer.Enabled = false;
                        this.Close();
                    }
                    //指定された回数を達してない場合
                    else
                    {
                        // Starting again at InnerRadius with no rings sends the next tick into the
                        // fill phase.
                        this._radius = this.InnerRadius;
                        this.num = 0;
                    }
                }
            }
            //変形の方向が中心に向かっている場合
            else
            {
                //波紋の数が最大数に達していない場合
                if (this._radius == this.OuterRadius && this.num < this.maxNum)
                {
                    this.num++;
                    this.Refresh();
                }
                //波紋の数が最大数に達し、内部に近づくにつれて波紋の数が減る場合
                else if (this._radius < this.InnerRadius && this.num > 0)
                {
                    // Mirrors the outward case. With the defaults the radius goes from 60 to 20 in
                    // steps of 8, then below 28 loses one ring per tick and reaches -28 with none
                    // left.
                    this._radius -= this.BlinkSteps;
                    this.num--;
                    this.Refresh();
                }
                //波紋の数が最大数に達し、内部に近づくにつれて波紋の数が減らない場合
                else if (this._radius <= this.OuterRadius && this.num == this.maxNum)
                {
                    this._radius -= this.BlinkSteps;
                    this.Refresh();
                }
                //波紋が消えた場合
                else if (this.num == 0)
                {
                    this.Repeat--;
                    //指定された回数を達した場合
                    if (this.Repeat == 0)
                    {
                        this.timer.Enabled = false;
                        this.Close();
                    }
                    //指定された回数を達してない場合
                    else
                    {
                        this._radius = this.OuterRadius;
                        this.num = 0;
                    }
                }
            }

        }

        private void Blink_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                g.SmoothingMode = SmoothingMode.HighQuality;

                // Rings are spaced one BlinkSteps apart in the direction of motion, starting at
                // _radius, so during the fill phase the trail grows out from the start radius.
                int r = this._radius;
                for (int i = 0; i < this.num; i++)
                {
                    // Alpha rises with the ring index. With num = maxNum = 6 it goes from 255*1/12
                    // = 21 for the ring at _radius to 255*6/12 = 127 for the farthest ring; a lone
                    // ring gets 255/7 = 36. The alpha of BlinkColor itself is not used.
                    Pen pen = new Pen(Color.FromArgb(255 * (i + 1) / (this.num + this.maxNum), this._blinkColor.R, this._blinkColor.G, this._blinkColor.B));
                    pen.Width = 2.0f;
                    g.DrawEllipse(pen, new Rectangle((this.Width / 2) - r, (this.Width / 2) - r, r * 2, r * 2));
                    if (this.Direction == BlinkDirection.Out)
                    {
                        r += this.BlinkSteps;
                        // The limit is checked after drawing. The ring at _radius is drawn even
                        // when it is already past the limit, so during the fade phase only that
                        // one ring shows.
                        if (r > this.OuterRadius)
                            break;
                    }
                    else
                    {
                        r -= this.BlinkSteps;
                        if (r < this.InnerRadius)
                            break;
                    }
                }
            }
        }

        //フォーカスを奪わないで最前面に表示させるために追加
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                // These extended styles keep the ripple above other windows and stop clicks from
                // activating it, working together with ShowWithoutActivation.
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x00000008;// WS_EX_TOPMOST
                cp.ExStyle |= 0x08000000;// WS_EX_NOACTIVATE
                return cp;
            }
        }

        /// <summary>
        /// In moves the rings from OuterRadius toward InnerRadius, and Out moves them the other
        /// way.
        /// </summary>
        public enum BlinkDirection { In, Out }

        #region Windows フォーム デザイナで生成されたコード

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// StartPosition Manual lets the Left and Top set in Start take effect. The constructor and
        /// Start replace the ClientSize set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Blink";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Blink";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Blink_Paint);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
