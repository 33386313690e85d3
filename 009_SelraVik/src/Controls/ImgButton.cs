using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SelraVik.Controls
{
    /// <summary>
    /// Two image properties with near-identical names are registered; both default to null and are
    /// read only by the control template.
    /// </summary>
    public class ImgButton : Button
    {
        #region public ImageSource SourceImg
        /// <summary>
        /// Member of SourceImg
        /// </summary>
        public ImageSource SourceImg
        {
            get { return (ImageSource)GetValue(SourceImgProperty); }
            set { SetValue(SourceImgProperty, value); }
        }

        /// <summary>
        /// Register a dependency property with the specified property name, property type, owner type and property metadata.
        /// </summary>
        public static readonly DependencyProperty SourceImgProperty =
            DependencyProperty.Register("SourceImg", typeof(ImageSource), typeof(ImgButton), new PropertyMetadata(null));
        #endregion

        #region public ImageSource SourceImage
        /// <summary>
        /// Member of SourceImage
        /// </summary>
        public ImageSource SourceImage
        {
            get { return (ImageSource)GetValue(SourceImageProperty); }
            set { SetValue(SourceImageProperty, value); }
        }

        /// <summary>
        /// Register a dependency property with the specified property name, property type, owner type and property metadata.
        /// </summary>
        public static readonly DependencyProperty SourceImageProperty =
            DependencyProperty.Register("SourceImage", typeof(ImageSource), typeof(ImgButton), new PropertyMetadata(null));

        #endregion

        #region constructor
        /// <summary>
        /// Static initializes an instance of ImgButton class.
        /// </summary>
        static ImgButton()
        {
            // Points the default style key at ImgButton so WPF looks up its own theme style
            // instead of the plain Button style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImgButton), new FrameworkPropertyMetadata(typeof(ImgButton)));
        }
        #endregion
    }
}
