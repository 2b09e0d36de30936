/*
 * Uploads textures to a URL as image files in an HTTP form post. The static entry points encode
 * textures as PNG, or as JPEG at quality 90. They then start a coroutine on a helper component,
 * because a static method cannot run a coroutine by itself. Each coroutine builds a WWWForm, waits
 * for the WWW request, and logs the outcome. It passes the response text to the callback only on
 * success, then disposes the request.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace CyroNor.Utils
{
	public class ImageUploader : MonoBehaviour
	{
		public delegate void ImageUploaderCallback(string data);

        /// <summary>
        /// Holds the helper component; the Instance getter creates it on first use. Unity's
        /// overloaded null check also reports a destroyed helper as null, so a new helper object is
        /// made in that case.
        /// </summary>
        private static ImageUploader mInstance = null;

        #region Singleton
        private static ImageUploader Instance
        {
            get
            {
                if (mInstance == null)
                {
                    // Create invisible game object
                    GameObject go = new GameObject("__image_uploader_helper__");

                    // Add and save the ImageUploader component
                    mInstance = go.AddComponent<ImageUploader>();
                }
                return mInstance;
            }
        }
        #endregion

		/// <summary>
		/// Encoding runs on the calling frame; only the network transfer is deferred to the
		/// coroutine.
		/// </summary>
		public static void UploadPNG(Texture2D texute, string url, string imagename = "file", ImageUploaderCallback callback = null)
		{
			Instance.StartCoroutine(UploadImageData(texute.EncodeToPNG(), "image/png", "png", url, imagename, callback));
		}

        public static void UploadJPEG(Texture2D texute, string url, string imagename = "file", ImageUploaderCallback callback = null)
		{
			Instance.StartCoroutine(UploadImageData(texute.EncodeToJPG(90), "image/jpeg", "jpg", url, imagename, callback));
		}

		/// <summary>
		/// All textures go into a single form and a single request, so the callback fires at most
		/// once for the whole batch.
		/// </summary>
		public static void UploadJPEGs(Texture2D[] textures, string url, string baseimagename = "file", ImageUploaderCallback callback = null)
		{
			ArrayList images_bytes = new ArrayList();
			foreach (Texture2D texute in textures)
			{
				images_bytes.Add(texute.EncodeToJPG(90));
			}
			Instance.StartCoroutine(UploadImagesData(images_bytes, "image/jpeg", "jpg", url, baseimagename, callback));
		}

		// Upload via web
		protected static IEnumerator UploadImageData(byte[] image_bytes, string contenttype, string extension, string url, string imagename = "file", ImageUploaderCallback callback = null)
		{
			// For example, imagename "file" and extension "png" give "file.png". The form field
			// itself is named just imagename.
			string filename = imagename + '.' + extension;

			// Create a Web Form
			var form = new WWWForm();
			form.AddBinaryData(imagename, image_bytes, filename, contenttype);

			var upload = new WWW(url, form);
			yield return upload;
			// On error the failure is only logged and the callback is never invoked, so callers
			// get no notice that the upload failed.
			if (upload.error == null)
			{
				Debug.Log("[ImageUploader] image upload complete");
				if (callback != null)
				{
					callback(upload.text);
				}
			}
			else
			{
				Debug.Log("[ImageUploader] Error during upload: " + upload.error);
			}
			// Runs after both the success and error branches, releasing the request either way.
			upload.Dispose();
		}

		protected static IEnumerator UploadImagesData(ArrayList images_bytes, string contenttype, string extension, string url, string imagename = "file", ImageUploaderCallback callback = null)
		{
			// Create a Web Form
			var form = new WWWForm();
			int i = 0;
			foreach(byte[] image_bytes in images_bytes)
			{
				// Numbering starts at 1 because of the pre-increment. With base name "file", two
				// images become fields file1 and file2, sent as file1.jpg and file2.jpg.
				string filename = imagename + (++i).ToString();
				form.AddBinaryData(filename, image_bytes, filename + '.' + extension, contenttype);
			}

			var upload = new WWW(url, form);
			yield return upload;
			if (upload.error == null)
			{
				Debug.Log("[ImageUploader] images upload complete");
				if (callback != null)
				{
					callback(upload.text);
				}
			}
			else
			{
				Debug.Log("[ImageUploader] Error during upload: " + upload.error);
			}
			upload.Dispose();
		}
	}

}
