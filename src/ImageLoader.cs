/*
 * Loads images by URL, downloading each URL only once while requests for it are waiting. Repeat
 * requests join the URL's entry in listWait. GetCachedWWW reads a file in persistentDataPath named
 * by a hash of the URL when that file is under 300 hours old, and otherwise downloads; a side
 * coroutine writes fresh downloads to that file. Loader fills a texture, hands it to the waiting
 * callbacks and UITextures, removes the entry and raises ClientEvent.ImageLoaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;

public class DataImage {
public string url;
public Texture2D texture;
}

public class DataUITexture {
public UITexture uiTexture;
public bool resize;
}

public class DataImageWait {
public DataImage dataImage;
public List<DataUITexture> uiTextures;
public List<System.Action<DataImage>> callBacks;
}

public class ImageLoader : MonoBehaviour {

static ImageLoader mInstance = null;
static ImageLoader Instance {
	// The first access also creates listWait; if no ImageLoader exists, mInstance stays null, so
	// the next access searches again and replaces listWait.
	get { if ( mInstance == null ) { mInstance = FindObjectOfType<ImageLoader>(); listWait = new Dictionary<string, DataImageWait>(); } return mInstance; }
} 

static Dictionary<string, DataImageWait> listWait;
static bool mLoading;

public static void Load( string urlImage, System.Action<DataImage> callBack ) {
	Load( urlImage, callBack, null, false );
}
public static void Load( string urlImage, UITexture uiTexture, bool resize = false ) {
	Load( urlImage, null, uiTexture, resize );
}
public static void Load( string urlImage, System.Action<DataImage> callBack, UITexture uiTexture, bool resize = false ) {
	if ( Instance != null )
		Instance.LoadImage( urlImage, callBack, uiTexture, resize );
}

void LoadImage( string url, System.Action<DataImage> callBack, UITexture uiTexture, bool resize ) {
	if ( url == string.Empty || url == null )
		return;

    // A URL that is already waiting gets this request appended instead of a second download; null
    // callbacks and textures are appended too, and the delivery loops skip them.
    if ( listWait.ContainsKey( url ) ) {
        DataImageWait wait = listWait[ url ];      
        DataUITexture dataTexture = new DataUITexture();
        dataTexture.uiTexture = uiTexture;
        dataTexture.resize = resize; 
        wait.uiTextures.Add( dataTexture );
		wait.callBacks.Add( callBack );
		return;
	}

	DataImageWait data = new DataImageWait();
	data.dataImage = new DataImage();
	data.dataImage.url = url;
    data.uiTextures = new List<DataUITexture>();

    if ( uiTexture != null ) {
        DataUITexture dataTexture = new DataUITexture();
        dataTexture.uiTexture = uiTexture;
        dataTexture.resize = resize; 
        data.uiTextures.Add( dataTexture );
    }
	data.callBacks = new List<System.Action<DataImage>>();
	if( callBack != null ) data.callBacks.Add( callBack );
	listWait.Add( url, data ); 

	StartCoroutine( Loader( url ) );
}

IEnumerator Loader( string url ) {
	mLoading = true;

	WWW loader = GetCachedWWW( url );

	yield return loader;

	// The 2x2 size is only a start, because LoadImageIntoTexture replaces the size and pixels with
	// those of the downloaded image.
	Texture2D texture = new Texture2D( 2, 2, TextureFormat.ARGB32, false );

	DataImage dataImage = new DataImage();
	dataImage.url = url;
	dataImage.texture = texture;

	// If the entry is already gone, nothing is delivered, but ImageLoaded is still raised with the
	// blank texture.
	if ( listWait.ContainsKey( url ) ) {

		var data = listWait[ url ];

		if ( string.IsNullOrEmpty( loader.error ) ) {
			loader.LoadImageIntoTexture( texture );  
			dataImage.texture = texture;
		} else {
			Debug.Log( "Erorr loading image: " + url + "\n" + loader.error );
			// On error the URL leaves the wait table, so a later request for it loads it again; the
			// download and the placeholder are released.
			listWait.Remove( url );
			loader.Dispose();
			Destroy( texture );
			yield break;
		}

		foreach( System.Action<DataImage> call in data.callBacks ) {
            if ( call == null )
                continue;
            // Skips callbacks whose target prints as "null", which is how Unity objects print once
            // destroyed.
            if ( call.Target != null && call.Target.ToString() == "null" )
                continue;
			call.Invoke( dataImage );
		}

        foreach ( DataUITexture dataTexture in data.uiTextures ) {
            if ( dataTexture == null || dataTexture.uiTexture == null ) 
                continue;             

			dataTexture.uiTexture.mainTexture = texture; 

            // With resize, the widget takes the image's pixel size; a 256x128 image sets width 256
            // and height 128.
            if ( dataTexture.resize ) {
				dataTexture.uiTexture.width = texture.width; 
				dataTexture.uiTexture.height = texture.height; 
			}
		}

		listWait.Remove( url );
	}	

	loader.Dispose();

	Resources.UnloadUnusedAssets();
	
	GameEventDispatcher.GameEvent( ClientEvent.ImageLoaded, dataImage );

	mLoading = false;
}                     

void RetryLoad( string url ) {
	StartCoroutine( Loader( url ) );
}

public static WWW GetCachedWWW( string url ) {
	string cachedPath = Application.persistentDataPath;

	// The file name is the decimal form of a 64-bit hash, so it can begin with a minus sign; the
	// same URL always maps to the same file.
	cachedPath += "/" + GetInt64HashCode( url ); 
	string filePath = cachedPath;

	bool web = false;
	WWW www = null;
	bool isCached = false;
	isCached = File.Exists( cachedPath );
	if ( isCached ) {
		DateTime fileTime = File.GetLastWriteTimeUtc( cachedPath );
		DateTime utcTime  = DateTime.UtcNow;

		// Age is in hours since the last write, and 300 hours is 12.5 days; only web downloads are
		// rewritten, so cache reads never reset the age.
		double Age = utcTime.Subtract(fileTime).TotalHours;
		if ( Age > 300 ) { 
			// cache is old..force a http download, a real app might validate first
			isCached = false;
		}
	}
	if ( isCached ) {
		string urlFileFormat = "file://" + filePath;
		Debug.Log( "TRYING FROM CACHE " + url + "  file " + urlFileFormat );
		www = new WWW( urlFileFormat );

	} else {// no cache..go to the http site
		web = true;
		www = new WWW( url );
	}
	// doLoad waits on the same WWW as the caller, so saving or deleting the file happens apart
	// from Loader's own handling.
	Instance.StartCoroutine( doLoad( www, cachedPath, web ) );
	return www;
}

static IEnumerator doLoad( WWW www, string filePath, bool web ) {
	yield return www;
	if ( www.error == null ) {
		if ( web ) { 
			Debug.Log( "SAVING DOWNLOAD  " + www.url + " to " + filePath );
			File.WriteAllBytes( filePath, www.bytes );
			Debug.Log( "SAVING DONE  " + www.url + " to " + filePath );
		} else { 
			Debug.Log( "SUCCESS CACHE LOAD OF " + www.url );
		}
	} else {
		if ( !web ) {
			File.Delete( filePath ); // cached file may be corrupt..remove it 
		}
		Debug.Log( "WWW ERROR " + www.error );
	}
}

static long GetInt64HashCode( string strText ) {
	Int64 hashCode = 0;
	if ( !string.IsNullOrEmpty( strText ) ) {
		// SHA-256 of the UTF-16 bytes; bytes 0–7, 8–15 and 24–31 are read as Int64 values and
		// XORed together, and null or empty text gives 0.
		Byte[] byteContents = Encoding.Unicode.GetBytes( strText );
		var hash = new SHA256CryptoServiceProvider();
		Byte[] hashBytes = hash.ComputeHash( byteContents );
		Int64 hashText = BitConverter.ToInt64( hashBytes, 0 );
		Int64 hashCodeStart = BitConverter.ToInt64( hashBytes, 8 );
		Int64 hashCodeEnd = BitConverter.ToInt64( hashBytes, 24 );
		hashCode = ( hashText ^ hashCodeStart  ^hashCodeEnd );
	}
	return hashCode;
}
}
