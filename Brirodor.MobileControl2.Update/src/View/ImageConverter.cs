/*
 * WPF value converter that turns a System.Drawing.Image into a WPF ImageSource for one-way
 * bindings, by encoding the image as PNG into memory and decoding that stream with BitmapImage.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace Brirodor.MobileControl2.Update.View
{
    [ValueConversion(typeof(System.Drawing.Image), typeof(System.Windows.Media.ImageSource))]
    public class ImageConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a System.Drawing.Image; any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return FromImage((System.Drawing.Image)value);
        }

        /// <summary>
        /// Only one-way conversion is supported; converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static ImageSource FromImage(System.Drawing.Image image)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            MemoryStream memoryStream = new MemoryStream();
            image.Save(memoryStream, ImageFormat.Png);
            // Rewind after Save, which leaves the position at the end of the data; otherwise
            // BitmapImage would read nothing.
            memoryStream.Position = 0;

            bitmap.StreamSource = memoryStream;

            bitmap.EndInit();

            return bitmap;
        }
    }
}
