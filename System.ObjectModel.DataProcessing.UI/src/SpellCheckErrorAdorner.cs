/*
 * Draws a red underline in a text box's adorner layer under each spelling error. HighLight first
 * removes every SpellCheckErrorAdorner from the box and then adds one per error, so each call
 * replaces the previous set; RemoveAllErrors only clears. Each adorner computes its end points
 * once, from character rectangles, and hides itself if the error wraps onto another line. A
 * generic Adorner<T> hosts a single child element over an adorned element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Norrivio.SpellCheck;


namespace System.ObjectModel.DataProcessing.UI
{
    public class SpellCheckErrorAdorner : Adorner
    {
        /// <summary>
        /// Shared by all boxes; removeAll takes it again while HighLight holds it, which works
        /// because a thread may re-enter a lock it already holds.
        /// </summary>
        static object __locker = new object();

        public static void HighLight(TextBox box, IList<ISpellingError> errors)
        {
            lock (__locker)
            {
                // Old underlines are removed before the checks below, so a hidden box or a null
                // list ends with no underlines at all.
                removeAll(box);

                AdornerLayer layer = AdornerLayer.GetAdornerLayer(box);
                if (layer != null && box != null && box.IsVisible && errors != null)
                {
                    foreach (var error in errors)
                        layer.Add(new SpellCheckErrorAdorner(box, error));
                    // Forces layout now so the new adorners are in place before returning.
                    box.UpdateLayout();
                }
            }
        }

        public static void RemoveAllErrors(TextBox box)
        {
            lock (__locker)
            {
                removeAll(box);
            }
        }
        private static void removeAll(TextBox box)
        {
            lock (__locker)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(box);
                if (layer != null)
                {
                    Adorner[] adorners = layer.GetAdorners(box);
                    if (adorners != null)
                    {
                        // Only this class's adorners are removed; others on the same box stay. The
                        // filtered array is built before any removal.
                        adorners = adorners.OfType<SpellCheckErrorAdorner>().Select(a=>(Adorner)a).ToArray();
                        foreach (Adorner adorn in adorners)
                            layer.Remove(adorn);
                    }
                }
            }
        }

        private ISpellingError Error { get; set; }
        private bool IsHidden { get; set; }
        /// <summary>
        /// One static pen, red and 2 units wide, used by every instance.
        /// </summary>
        private static Pen __pen = new Pen(new SolidColorBrush(Colors.Red), 2);
        private Point Start;
        private Point End;
        public SpellCheckErrorAdorner(UIElement adornedElement, ISpellingError err)
            : base(adornedElement)
        {
            IsHidden = false;
            Error = err;
            CalculateGeometry();
        }

        private void CalculateGeometry()
        {
            try
            {
                var box = AdornedElement as TextBox;
                int startIndex, endIndex;
                {
                    ISpellingError err = Error;
                    startIndex = err.Start;
                    // The last character of the error, not one past it. Example: Start 4, Length 3
                    // spans characters 4 to 6.
                    endIndex = err.Start + err.Length - 1;
                }
                Rect startRect = box.GetRectFromCharacterIndex(startIndex);

                Point stPoint = startRect.BottomLeft;
                // The trailing-edge rectangle of the last character puts the end at its right
                // side. If the two bottoms differ, the word wraps across lines and the adorner
                // hides instead of drawing a slanted line.
                Point finPoint = box.GetRectFromCharacterIndex(endIndex, true).BottomLeft;
                if (stPoint.Y != finPoint.Y)
                {
                    IsHidden = true;
                }

                // Computed once here; after scrolling or resizing, the behavior replaces the
                // adorners through HighLight rather than moving them.
                Start = stPoint;
                End = finPoint;
            }
            catch (Exception)
            { };
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (IsHidden)
                return;
            // Clipped to the box's size so underlines for characters outside its bounds are not
            // drawn.
            drawingContext.PushClip(new RectangleGeometry(new Rect(new Point(), AdornedElement.RenderSize)));
            drawingContext.DrawLine(__pen, Start, End);
            
            drawingContext.Pop();
        }
    }

    /// <summary>
    /// Keeps one child element in its own visual collection and remeasures when the adorned element
    /// resizes; the constructor's cast requires the adorned element to be a FrameworkElement.
    /// </summary>
    internal class Adorner<T> : Adorner where T : UIElement
    {
        public Adorner(UIElement adornedElement, T adorningElement)
            : base(adornedElement)
        {
            Children = new VisualCollection(this);
            this.AdorningElement = adorningElement;
            Children.Add(AdorningElement);
            ((FrameworkElement)AdornedElement).SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }

        public T AdorningElement { get; private set; }
        public VisualCollection Children { get; private set; }

        protected override Visual GetVisualChild(int index)
        {
            return Children[index];
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return Children.Count;
            }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                return ((IEnumerable)Children).GetEnumerator();
            }
        }
        protected override Size MeasureOverride(Size constraint)
        {
            AdornedElement.Measure(constraint);
            AdorningElement.Measure(constraint);
            // The adorner's size is the child's desired size after both elements are measured
            // against the same constraint.
            return new Size(AdorningElement.DesiredSize.Width, AdorningElement.DesiredSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The child fills the whole area given to the adorner.
            AdorningElement.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
