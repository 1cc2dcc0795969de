// Stand-in for WpfAnimatedGif's ImageBehavior (WpfAnimatedGif is not served here): an animated
// GIF set as an Image's animated source plays its frames in that Image.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        private static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached(
            "AnimatedSource", typeof(ImageSource), typeof(ImageBehavior), new PropertyMetadata(null, animationChanged));

        /// <summary>
        /// Plays once unless set otherwise.
        /// </summary>
        private static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached(
            "RepeatBehavior", typeof(RepeatBehavior), typeof(ImageBehavior), new PropertyMetadata(new RepeatBehavior(1), animationChanged));

        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.SetValue(AnimatedSourceProperty, value);
        }

        public static void SetRepeatBehavior(Image image, RepeatBehavior value)
        {
            image.SetValue(RepeatBehaviorProperty, value);
        }

        private static void animationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image image = (Image)d;
            ImageSource source = (ImageSource)image.GetValue(AnimatedSourceProperty);
            image.BeginAnimation(Image.SourceProperty, null);
            image.Source = source;

            BitmapImage bitmap = source as BitmapImage;
            if (bitmap == null || bitmap.UriSource == null)
            {
                return;
            }
            Uri uri = bitmap.UriSource.IsAbsoluteUri ? bitmap.UriSource : new Uri(bitmap.BaseUri, bitmap.UriSource);
            GifBitmapDecoder decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad) as GifBitmapDecoder;
            if (decoder == null || decoder.Frames.Count < 2)
            {
                return;
            }

            // Each GIF frame may cover only part of the picture: draw it over the frames before it
            // at its offset, and show it for its delay (hundredths of a second).
            ObjectAnimationUsingKeyFrames animation = new ObjectAnimationUsingKeyFrames();
            BitmapSource first = decoder.Frames[0];
            RenderTargetBitmap picture = null;
            TimeSpan time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                BitmapMetadata metadata = (BitmapMetadata)frame.Metadata;
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    if (picture != null)
                    {
                        context.DrawImage(picture, new Rect(0, 0, picture.Width, picture.Height));
                    }
                    context.DrawImage(frame, new Rect(metadataValue(metadata, "/imgdesc/Left", 0), metadataValue(metadata, "/imgdesc/Top", 0),
                        frame.PixelWidth, frame.PixelHeight));
                }
                picture = new RenderTargetBitmap(first.PixelWidth, first.PixelHeight, 96, 96, PixelFormats.Pbgra32);
                picture.Render(visual);
                picture.Freeze();
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(picture, KeyTime.FromTimeSpan(time)));
                int delay = metadataValue(metadata, "/grctlext/Delay", 10);
                time += TimeSpan.FromMilliseconds(10 * (delay > 0 ? delay : 10));
            }
            animation.Duration = time;
            animation.RepeatBehavior = (RepeatBehavior)image.GetValue(RepeatBehaviorProperty);
            image.BeginAnimation(Image.SourceProperty, animation);
        }

        private static int metadataValue(BitmapMetadata metadata, string query, int fallback)
        {
            return metadata != null && metadata.ContainsQuery(query) ? Convert.ToInt32(metadata.GetQuery(query)) : fallback;
        }
    }
}
