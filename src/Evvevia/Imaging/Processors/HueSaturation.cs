/*
 * Recolours a bitmap by building a colour matrix from a hue, a saturation and fixed brightness and
 * contrast values, then redrawing the image through it onto a copy. Both overloads take the same
 * steps: copy the input, configure the matrix, draw with SourceCopy, dispose the input and return
 * the copy. Any failure disposes the copy and is rethrown as ImageProcessingException, leaving the
 * input undisposed.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;

using Evvevia.Imaging.Exceptions;
using Evvevia.Imaging.Helpers;


namespace Evvevia.Imaging.Processors
{
	public class HueSaturation
	{
		public HueSaturation()
		{
		}
		
		/// <summary>
		/// The bitmap read from fsimage.Image is disposed on success, so the caller owns only the
		/// returned copy afterwards.
		/// </summary>
		public Bitmap ProcessImage( FSImage fsimage, int hue, int saturation )
		{
			Bitmap tmpImg = null;
			Bitmap img    = fsimage.Image;

	 		int brightness = 88;
			int contrast   = 88;

			try
			{
				tmpImg = new Bitmap( img );
				
				ImageAttributes imageAttributes = new ImageAttributes();
				QColorMatrix colorMatrix = new QColorMatrix();
	
				colorMatrix.RotateHue( hue );
				// Saturation is scaled as a fraction of 255, so 255 gives 1.0 and 128 gives about
				// 0.5, while hue goes in unscaled.
				colorMatrix.SetSaturation( saturation / 255F );
				// Brightness and contrast stay fixed at 88, passed as about 0.345 each.
				colorMatrix.SetBrightness( brightness / 255F );
				colorMatrix.SetContrast( contrast / 255F );
				
				imageAttributes.SetColorMatrix( colorMatrix.ToColorMatrix() );
				
				using( System.Drawing.Graphics gx = Graphics.FromImage( tmpImg ) )
				{				
					Rectangle rect = new Rectangle( 0, 0, img.Width, tmpImg.Height );
					// The original is drawn onto the copy through the matrix, so the result replaces
					// the copy's pixels in one pass.
					gx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
					gx.DrawImage( img, rect, 0, 0, img.Width, tmpImg.Height, GraphicsUnit.Pixel, imageAttributes );
				}

				img.Dispose();
				img = tmpImg;
			}
			catch( Exception ex )
			{
				if( tmpImg != null )
				{
					tmpImg.Dispose();
				}

				throw new ImageProcessingException( ImagingStrings.ErrorApplyHueSaturation, ex );
			}
			
			return img;
		}
	

		public Bitmap ProcessImage( Bitmap image, int hue, int saturation )
		{
			Bitmap tmpImg = null;
			
	 		int brightness = 88;
			int contrast   = 88;

			try
			{
				tmpImg = new Bitmap( image );
				
				ImageAttributes imageAttributes = new ImageAttributes();
				QColorMatrix colorMatrix = new QColorMatrix();
	
				colorMatrix.RotateHue( hue );
				colorMatrix.SetSaturation( saturation / 255F );
				colorMatrix.SetBrightness( brightness / 255F );
				colorMatrix.SetContrast( contrast / 255F );
				
				imageAttributes.SetColorMatrix( colorMatrix.ToColorMatrix() );
				
				using( System.Drawing.Graphics gx = Graphics.FromImage( tmpImg ) )
				{				
					Rectangle rect = new Rectangle( 0, 0, image.Width, tmpImg.Height );
					gx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
					gx.DrawImage( image, rect, 0, 0, image.Width, tmpImg.Height, GraphicsUnit.Pixel, imageAttributes );
				}

				// As in the FSImage overload, the passed bitmap is disposed once the copy is
				// drawn.
				image.Dispose();
				image = tmpImg;
			}
			catch( Exception ex )
			{
				if( tmpImg != null )
				{
					tmpImg.Dispose();
				}

				throw new ImageProcessingException( ImagingStrings.ErrorApplyHueSaturation, ex );
			}
			
			return image;
		}
	}
}
