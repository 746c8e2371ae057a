/*
 * Adds pinch-to-zoom to the single child held in Content by changing the child's Scale and
 * translation. State carried between gestures lives in these fields: the scale and offsets are
 * kept when a pinch ends and used at the start of the next one.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace caldaZo.Common.components.elements
{
    public class ZoomableImage : ContentView
    {
        /// <summary>
        /// startScale is the content scale when a pinch began. currentScale is the running scale,
        /// kept across pinches and never below 1.
        /// </summary>
        private double startScale = 1, currentScale = 1;
        /// <summary>
        /// Translation saved when the last pinch completed, used as the base for the next pinch.
        /// </summary>
        private double xOffset = 0, yOffset = 0;

        /// <summary>
        /// Content must be set before the first pinch, because the handler reads Content's size and
        /// position.
        /// </summary>
        public ZoomableImage()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {

                startScale = Content.Scale;
                // With the anchor at the top-left corner, scaling grows right and down, and the
                // translation computed below shifts the content so the zoom follows the fingers.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {

                // e.Scale is the change since the last update, so it is turned into a step and
                // weighted by startScale. With startScale 2 and e.Scale 1.1, currentScale grows by
                // 0.2.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = System.Math.Max(1, currentScale);

                // ScaleOrigin is normalized to the view, so the content's rendered position and
                // the ratio of view size to scaled content size convert it into a fraction of the
                // content itself.
                var renderedX = Content.X + xOffset;
                var deltaX = renderedX / Width;
                var deltaWidth = Width / (Content.Width * startScale);
                var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                var renderedY = Content.Y + yOffset;
                var deltaY = renderedY / Height;
                var deltaHeight = Height / (Content.Height * startScale);
                var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;


                var targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                var targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                // Translation is kept between -size × (scale - 1) and 0, so the scaled content
                // always covers the view. For a width of 300 at scale 2, TranslationX stays in
                // -300 to 0.
                Content.TranslationX = targetX.Clamp(-Content.Width * (currentScale - 1), 0);
                Content.TranslationY = targetY.Clamp(-Content.Height * (currentScale - 1), 0);

                Content.Scale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                // The final translation becomes the base offset for the next pinch, so a new pinch
                // continues from where the last one left the image.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }
    }
}
