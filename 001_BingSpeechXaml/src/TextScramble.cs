/*
 * Animates three text blocks with random lowercase letters and spaces, refreshed by a dispatcher
 * timer ten times a second. One 15-character string drifts gradually: on each tick its letters may
 * step to a neighbouring letter or become spaces, and its spaces may turn back into letters. The
 * other two blocks get freshly generated strings on every tick. The constructor builds the
 * drifting string and wires the timer, but no block text is set until StartScramble starts
 * ticking. StopScramble halts updates and leaves the last text showing.
 */
namespace Bing.Speech.Xaml
{
    using System;
    using System.Text;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    internal class TextScramble
    {
        private const int targetStringLength = 15;
        private static readonly double characterMutationRate = 0.1;
        private static readonly double scrambleStringSpaceRate = 0.05;
        private static readonly double garbageStringSpaceRate = 0.5;
        private static readonly string alphabet = "abcdefghijklmnopqrstuvwxyz";
        private static readonly char spaceCharacter = ' ';
        /// <summary>
        /// 1000 / 10 gives a 100 ms interval, which is ten refreshes per second.
        /// </summary>
        private static readonly int scrambleRefreshRate = 1000 / 10;
        private string scrambleString;
        private string opaqueScrambleString;
        private string garbageString;
        private readonly TextBlock opaqueScrambleTextBlock;
        private readonly TextBlock scrambleTextBlock;
        private readonly TextBlock garbageTextBlock;
        private DispatcherTimer dispatcherTimer;
        private Random rand;

        public TextScramble(TextBlock newOpaqueScrambleBlock, TextBlock newScrambleBlock, TextBlock newGarbageBlock)
        {
            this.opaqueScrambleTextBlock = newOpaqueScrambleBlock;
            this.scrambleTextBlock = newScrambleBlock;
            this.garbageTextBlock = newGarbageBlock;
            this.rand = new Random();
            this.dispatcherTimer = new DispatcherTimer();
            // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so only
            // the millisecond field is set.
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, scrambleRefreshRate);
            this.dispatcherTimer.Tick += this.Tick;

            // About one character in twenty starts as a space, because scrambleStringSpaceRate is
            // 0.05.
            this.scrambleString = "";
            for (int i = 0; i < targetStringLength; i++)
            {
                this.scrambleString += this.GetRandomChar(true, scrambleStringSpaceRate);
            }
        }

        public void StartScramble()
        {
            this.dispatcherTimer.Start();
        }

        public void StopScramble()
        {
            this.dispatcherTimer.Stop();
        }

        /// <summary>
        /// DispatcherTimer raises Tick on the UI thread, so the TextBlocks can be assigned
        /// directly. The drifting string is mutated before assignment, so its block shows the new
        /// state.
        /// </summary>
        private void Tick(object sender, object e)
        {
            this.MutateScrambleString();
            this.garbageString = this.GenerateGarbageString(targetStringLength);
            // The opaque block gets just two fresh characters each tick.
            this.opaqueScrambleString = this.GenerateGarbageString(2);

            this.opaqueScrambleTextBlock.Text = this.opaqueScrambleString;
            this.scrambleTextBlock.Text = this.scrambleString;
            this.garbageTextBlock.Text = this.garbageString;
        }

        private char GetRandomChar(bool allowSpaces, double spaceRate)
        {
            // The space check consumes a random draw only when spaces are allowed. For example,
            // with a rate of 0.5 about half the characters are spaces.
            if (allowSpaces && this.rand.NextDouble() < spaceRate)
            {
                return spaceCharacter;
            }

            return alphabet[this.rand.Next(alphabet.Length)];
        }

        private char MutateChar(char inputChar)
        {
            int index = alphabet.IndexOf(inputChar);
            // Next(2) yields 0 or 1, so the offset is either -1 or +1.
            int mutationOffset = (this.rand.Next(2) * 2) - 1;
            int indexOffset = index + mutationOffset;
            // Clamping keeps 'a' from stepping below the alphabet and 'z' from stepping past it;
            // each stays put instead.
            indexOffset = Math.Min(alphabet.Length - 1, Math.Max(0, indexOffset));
            return alphabet[indexOffset];
        }

        private void MutateScrambleString()
        {
            // The loop works on the current string length.
            int stringLength = this.scrambleString.Length;
            StringBuilder mutatingStringBuilder = new StringBuilder(this.scrambleString);

            for (int i = 0; i < stringLength; i++)
            {
                char character = this.scrambleString[i];
                // Neighbours wrap around, so the first and last characters count as adjacent.
                char prevChar = i == 0 ? this.scrambleString[stringLength - 1] : this.scrambleString[i - 1];
                char nextChar = i == stringLength - 1 ? this.scrambleString[0] : this.scrambleString[i + 1];

                // Checks read the unmodified scrambleString, so edits made earlier in this pass
                // don't affect later characters' neighbour tests. Only the first branch whose
                // conditions pass applies to a character. A letter is considered for becoming a
                // space only when both of its original neighbours are letters.
                if (character == spaceCharacter && this.rand.NextDouble() < scrambleStringSpaceRate)
                {
                    mutatingStringBuilder[i] = this.GetRandomChar(false, 0); // switch a space for a non-space character
                }
                else if (character != spaceCharacter && prevChar != spaceCharacter && nextChar != spaceCharacter && this.rand.NextDouble() < scrambleStringSpaceRate)
                {
                    mutatingStringBuilder[i] = spaceCharacter; // replace random character with a space
                }
                else if (character != spaceCharacter && this.rand.NextDouble() < characterMutationRate)
                {
                    mutatingStringBuilder[i] = this.MutateChar(character); // shift character to a neighbouring letter
                }
            }

            this.scrambleString = mutatingStringBuilder.ToString();
        }

        /// <summary>
        /// Tick always passes the length explicitly, so the default of 15 is not used there.
        /// </summary>
        private string GenerateGarbageString(int strLen = targetStringLength)
        {
            string retVal = "";
            for (int i = 0; i < strLen; i++)
            {
                retVal += this.GetRandomChar(true, garbageStringSpaceRate);
            }

            return retVal;
        }
    }
}
