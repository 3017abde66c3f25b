/*
 * Decodes an image file scaled down near a target size in two passes. The first pass reads only
 * the image's dimensions, and the second decodes the pixels with a sample factor worked out from
 * them. Each result is also kept in the static resizedBitmap, replacing the previous one. Any
 * exception is logged and gives null.
 */
using System;

using Android.Graphics;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// Bitmap helpers.
    /// </summary>
    public static class BitmapHelpers
    {   
        public static Bitmap resizedBitmap;

		/// <summary>
		/// Loads the and resize bitmap.
		/// </summary>
		/// <returns>The and resize bitmap.</returns>
		/// <param name="fileName">File name.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
		{
			try
			{
				BitmapFactory.Options bitmapOptions = new BitmapFactory.Options
                {
					InJustDecodeBounds = true
                };
				BitmapFactory.DecodeFile(fileName, bitmapOptions);
                int outHeight = bitmapOptions.OutHeight;
                int outWidth = bitmapOptions.OutWidth;
                int inSampleSize = 1;          
				if (outHeight > height || outWidth > width) {
					// The factor comes from the image's shorter side, and integer division rounds
					// it down. For example, a 4000x3000 file with a target of 800x600 gives
					// 3000/600 = 5.
					inSampleSize = outWidth > outHeight ? outHeight / height : outWidth / width;
				}

				bitmapOptions.InSampleSize = inSampleSize;
				bitmapOptions.InJustDecodeBounds = false;
				resizedBitmap = BitmapFactory.DecodeFile(fileName, bitmapOptions);
				return resizedBitmap;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex,"LoadAndResizeBitmap");
                return null;
            }
        }     
    }
}
