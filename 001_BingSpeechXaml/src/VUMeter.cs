namespace Bing.Speech.Xaml
{
    using System;
    using Windows.UI;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Media;
    using Windows.UI.Xaml.Shapes;

    /// <summary>
    /// Draws the audio level on a canvas as a row of bars, one bar per 8 px column. Each tick moves
    /// the bars one column to the left and draws the newest level in the last column.
    /// </summary>
    internal class VUMeter
    {
        private const int columnWidth = 8;
        private const double maxBarHeight = 40;
        private static readonly SolidColorBrush barBrush = new SolidColorBrush(Colors.White);
        private readonly Canvas canvas;
        private Rectangle[] bars = new Rectangle[0];

        public VUMeter(Canvas canvas)
        {
            this.canvas = canvas;
        }

        public void Draw(int columns)
        {
            this.canvas.Children.Clear();
            this.bars = new Rectangle[columns];
            for (int i = 0; i < columns; i++)
            {
                this.bars[i] = new Rectangle { Width = columnWidth - 2, Height = 0, Fill = barBrush };
                Canvas.SetLeft(this.bars[i], i * columnWidth);
                this.canvas.Children.Add(this.bars[i]);
            }
        }

        public void Tick(double level)
        {
            if (this.bars.Length == 0)
            {
                return;
            }
            for (int i = 1; i < this.bars.Length; i++)
            {
                this.bars[i - 1].Height = this.bars[i].Height;
            }
            // Levels run from 0 to 100; quieter or louder levels are held at the ends.
            this.bars[this.bars.Length - 1].Height = Math.Min(100, Math.Max(0, level)) * maxBarHeight / 100;
        }
    }
}
