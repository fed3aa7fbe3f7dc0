/*
 * Adds mouse selection to a TextBlock. Mouse down records the start pointer, and each move
 * repaints the previous drag range AliceBlue and the current one Wheat. Mouse up paints the final
 * range Yellow, stores its text in SelectedText, passes it to OnTextSelected subscribers and copies
 * it to the clipboard. Highlighting sets the Background of the text itself, so it stays in the
 * inlines until it is repainted.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using System.Windows.Documents;

namespace Tools
{
    // this class provides SELECTION feature for TextBlock,
    // while the usual TextBlock is not designed for such feature
    public class TextBlockMoo : TextBlock
    {
        /// <summary>
        /// The last drag position. (-1,-1) after mouse down means no move has been seen yet.
        /// </summary>
        Point mLastDragPosition;


       

        TextPointer mStartSelectPosition;
        TextPointer mTempSelectPosition;
        /// <summary>
        /// Only the mouse-down pointer carries across all three handlers. The others are refreshed
        /// on each event.
        /// </summary>
        TextPointer mEndSelectPosition;

        Brush mSaveForeGroundBrush;
        Brush mSaveBackGroundBrush;
        TextRange mTextRange;
        TextRange mTempTextRange;

        bool mSelecting;

        public delegate void TextSelectedHandler(string SelectedText);
        public event TextSelectedHandler OnTextSelected;
        public string SelectedText = "";

        /// <summary>
        /// Passes SelectedText to OnTextSelected subscribers, if there are any.
        /// </summary>
        protected void RaiseEvent()
        {
            if (OnTextSelected != null)
                OnTextSelected(SelectedText);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (mSelecting == true)
            {
                var pos = e.GetPosition(this);
                var textPointer = this.GetPositionFromPoint(pos, true);

                // The first move after mouse down has no earlier range to undo. A repeat of the
                // previous position returns before any repainting.
                if ((mLastDragPosition.X != -1) && (mLastDragPosition.Y != -1))
                {
                    if (mLastDragPosition == pos)
                        return;

                    mTempTextRange = new TextRange(mStartSelectPosition, mTempSelectPosition);
                    mTempTextRange.ApplyPropertyValue(TextElement.BackgroundProperty,
                             new SolidColorBrush(Colors.AliceBlue));
                }

                mLastDragPosition = pos;
                mTempSelectPosition = this.GetPositionFromPoint(mLastDragPosition, true);


                mTextRange = new TextRange(mStartSelectPosition, textPointer);
                mTextRange.ApplyPropertyValue(TextElement.BackgroundProperty,
                             new SolidColorBrush(Colors.Wheat));

            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            mSelecting = true;

            mLastDragPosition.X = -1;
            mLastDragPosition.Y = -1;

            base.OnMouseDown(e);           

            // Repaints the last finished range AliceBlue before the new drag begins.
            if (mTextRange != null)
            {
                mTextRange.ApplyPropertyValue(TextElement.BackgroundProperty,
                         new SolidColorBrush(Colors.AliceBlue));
            }

            var pos = e.GetPosition(this);

            mStartSelectPosition = this.GetPositionFromPoint(pos, true);

        }


        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
           


            base.OnMouseUp(e);

            var pos = e.GetPosition(this);

            mEndSelectPosition = this.GetPositionFromPoint(pos, true);

            // Any exception here is swallowed, such as a busy clipboard. SelectedText may already
            // hold the new text when the clipboard call fails. mSelecting is reset below either
            // way.
            try
            {
                mTextRange = new TextRange(mStartSelectPosition, mEndSelectPosition);
                mTextRange.ApplyPropertyValue(TextElement.BackgroundProperty,
                         new SolidColorBrush(Colors.Yellow));
                SelectedText = mTextRange.Text;
                RaiseEvent();

                Clipboard.SetText(SelectedText);

            }
            catch (Exception ex)
            {
            }

            mSelecting = false;
        }
    }
}
