namespace Nokia.NokiaPhotos.ContentTypes
{
    using System.Windows;

    /// <summary>
    /// Defines the operations to edit a photo
    /// </summary>
    public interface INPCTEditImage
    {
        /// <summary>
        /// Gets or sets a value indicating whether panning is allowed
        /// </summary>
        /// <value><c>true</c> if panning is allowed; otherwise <c>false</c> </value>
        bool CanPan { get; set; }

        /// <summary>
        /// turns the presented image to black and white
        /// </summary>
        void BlackAndWhite();

        /// <summary>
        /// turns the presented image to sepia
        /// </summary>
        void Sepia();

        /// <summary>
        /// explicitly auto corrects the image
        /// </summary>
        void AutoCorrect();

        /// <summary>
        /// Changes the contrast and brightness of the image
        /// </summary>
        /// <param name="contrastValue">the contrast value.
        /// The values are between 0-1, value of 1 being 100% contrast active, value of 0 being 0% contrast active. </param>
        /// <param name="brightnessValue">the brightness value.
        /// The values are between 0-1, value of 1 being 100% brightness active, value of 0 being 0% brightness active.</param>
        /// <param name="newImage">if set to <c>true</c> a new image is stored internally.
        /// If not set, Undo functionality can be used to return to the image.</param>
        /// <param name="contrastSave">the contrast value of the saved mask.</param>
        /// <param name="brightnessSave">the brightness value of the saved mask.</param>
        /// <param name="sharpnessSave">the sharpness value of the saved mask.</param>
        void SetContrastBrightness(double contrastValue, double brightnessValue, bool newImage, double contrastSave, double brightnessSave, double sharpnessSave);

        /// <summary>
        /// Stores a the currently visible image for the Drag Base
        /// </summary>
        void StoreDragBase();

        /// <summary>
        /// Changes the sharpness of the image
        /// </summary>
        /// <param name="sharpnessValue">The sharpness value.
        /// The values are between 0-1, value of 1 being 100% sharpness active, value of 0 being 0% sharpness active.</param>
        /// <param name="contrastSave">the contrast value of the saved mask.</param>
        /// <param name="brightnessSave">the brightness value of the saved mask.</param>
        /// <param name="sharpnessSave">the sharpness value of the saved mask.</param>
        void SetSharpness(double sharpnessValue, double contrastSave, double brightnessSave, double sharpnessSave);

        /// <summary>
        /// Returns back to the previous state of the image
        /// </summary>
        void Undo();

        /// <summary>
        /// Sets the aspect ratio of the image
        /// </summary>
        /// <param name="aspect">the new aspect ratio
        /// The aspect ratio delta can be used to determine some predefined ratios:
        /// 4/3 
        /// 5/4 
        /// 9/16 
        /// Free
        /// </param>
        void SetAspectRatio(Size aspect);

        /// <summary>
        /// Starts using the crop view on the image
        /// </summary>
        void CropStart();

        /// <summary>
        /// Ends using the crop view on the image
        /// </summary>
        void CropEnd();

        /// <summary>
        /// Starts using the red eye view on the image
        /// </summary>
        void RedEyeStart();

        /// <summary>
        /// Ends using the red eye view on the image
        /// </summary>
        /// <param name="sensitivity">The sensitivity to apply for the redeye detection</param>
        void RedEyeEnd(int sensitivity);

        void ResetTracker();

        /// <summary>
        /// Saves the current image as new image to the given uri
        /// </summary>
        /// <param name="uri">the file path where to save the new image</param>
        void SaveAs(string uri);

        /// <summary>
        /// Shows the original image
        /// </summary>
        void ShowOriginalImage();

    }
}
