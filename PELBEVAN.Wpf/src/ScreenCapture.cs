using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// スクリーン上のウィンドウ（ビジュアル）のスクリーンキャプチャを行うヘルパークラスです
    /// </summary>
    public static class ScreenCapture
    {
        /// <summary>
        /// ビジュアルからビットマップを作成します
        /// </summary>
        /// <param name="visual">ビジュアル</param>
        /// <returns>キャプチャされたビットマップ</returns>
        public static RenderTargetBitmap VisualToBitmap(Visual visual)
        {
            // Bounds can have a non-zero offset; only their size is used, for the bitmap and for
            // the drawn rectangle.
            var bounds = VisualTreeHelper.GetDescendantBounds(visual);
            // Fixed at 96 DPI, so pixel size equals device-independent size and high-DPI detail is
            // lost; truncation can give zero width or height.
            var renderTargetBitmap = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);

            DrawingVisual _drawingVisual = new DrawingVisual();
            using (var context = _drawingVisual.RenderOpen())
            {
                VisualBrush _visualBrush = new VisualBrush(visual);
                // The VisualBrush stretches the content over the rectangle, so it is drawn at the
                // bitmap's origin and is not clipped by the bounds' offset.
                context.DrawRectangle(_visualBrush, null, new Rect(bounds.Size));
            }

            renderTargetBitmap.Render(_drawingVisual);    // スクリーン キャプチャ！
            // Freezing makes the bitmap read-only.
            renderTargetBitmap.Freeze(); // いつでも別のスレッドで利用できるように凍結しておきます。

            return renderTargetBitmap;
        }

        /// <summary>
        /// RenderTargetBitmapを画像のバイナリに変換し、ストリームに保存する（汎用メソッド）
        /// </summary>
        /// <param name="renderTargetBitmap">レンダリング済みビットマップ</param>
        /// <param name="stream">画像ファイルデータストリーム</param>
        /// <param name="encoder">ビットマップエンコーダー。指定しなければPngBitmapEncoderが使用されます。</param>
        public static void SaveImage(RenderTargetBitmap renderTargetBitmap, Stream stream, BitmapEncoder encoder)
        {
            // A null encoder falls back to PNG. An encoder can only be saved once, so a passed one
            // cannot be reused.
            encoder = encoder ?? new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            encoder.Save(stream);
        }

        public static void SaveVisual(Visual visual, Stream stream, BitmapEncoder encoder)
        {
            SaveImage(VisualToBitmap(visual), stream, encoder);
        }

        public static byte[] ToImageByteArray(this Visual visual, BitmapEncoder encoder = null)
        {
            using (var stream = new MemoryStream())
            {
                SaveImage(VisualToBitmap(visual), stream, encoder);
                // ToArray still works after the stream position has moved past the end of the
                // written data.
                return stream.ToArray();
            }
        }
    }
}
