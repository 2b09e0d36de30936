/*
 * Shows one garage view of a car by downloading body, wheel and vinyl sprites and blending them
 * with a shader into one render texture; in the car shop it shows a single shop image instead.
 * Game events drive it: CarCurrentUpdated feeds CheckCarImage, which works out which parts changed
 * and starts only those loads. Each loader callback stores its DataImage and calls CheckImages,
 * which composites once all three parts have textures, so the order in which downloads finish does
 * not matter. The static underSet, openCarImage and animation flag carry the open-hood state
 * across scene instances, and the CarFront view also blends the owner's graffiti into its
 * background.
 */
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using System;
using System.Collections;
using UnityEngine;
using Debug = CyroNor.Debug;

public class GarageScene : GameEvent
{
    /// <summary>
    /// %model% is replaced by modelID and the result is appended to AppConfig.ClientPath; for model
    /// 7 the path part becomes cars/7/shop.png.
    /// </summary>
    private const string CARSHOP_IMAGE_PATH = "cars/%model%/shop.png";
    /// <summary>
    /// %image% is replaced by the folder/name pair built in LoadGraffitiImage, and the result is
    /// prefixed with the upload server address.
    /// </summary>
    private const string IMAGE_PATH = "upload/custom/%image%.png";
    /// <summary>
    /// Static, so it is shared by every scene instance: it is true after the CarUnder view has
    /// shown its image, which makes the next CarFront CheckImages show the stored openCarImage and
    /// reverse the hood tween instead of blending.
    /// </summary>
    public static bool underSet;
    /// <summary>
    /// Read and cleared by ListGUI when the Main scene is built, to refresh user info and friends
    /// after a race.
    /// </summary>
    public static bool raceFinished;
    /// <summary>
    /// Compared with ListGUI.curScene so only the instance for the active scene reacts to car
    /// updates; it also picks the shader, the vinyl view number and whether wheels are downloaded.
    /// </summary>
    public GarageSceneType sceneType;
    /// <summary>
    /// Passed to the AppConfig sprite path builders to choose the view of the car and wheel
    /// sprites.
    /// </summary>
    public string carView;
    public UITexture textureBack;
    public UITexture textureCar;
    public UITexture textureWheels;
    public UITexture textureVinyls;
    public UITexture textureGraffiti;
    public UITexture textureGraffitiMask;
    public TweenAlpha carAlpha;
    public GameObject iconLoading;
    public UIPlaySound soundOpenHood;
    public UIPlaySound soundCloseHood;
    /// <summary>
    /// The three parts CheckImages waits for; each Load method replaces its field before
    /// requesting, and the loaded callback overwrites it with the result.
    /// </summary>
    private DataImage imageCar;
    private DataImage imageVinyls;
    private DataImage imageWheels;
    /// <summary>
    /// Original CarFront background, cached in Start before any graffiti composite replaces
    /// textureBack.mainTexture, so every graffiti blend starts from the unmodified background.
    /// </summary>
    private Texture2D mGarageFrontBackTexture;
    private Player player;
    /// <summary>
    /// A shop selection clears carGarage; carGarage holds the last DC_CarData whose parts were
    /// loaded.
    /// </summary>
    private DC_ShopCar carShop;
    private DC_CarData carGarage;
    /// <summary>
    /// Last shop model loaded; 0 means none, which LoadImage treats as nothing to reload.
    /// </summary>
    private int modelID;
    /// <summary>
    /// Color and disk currently shown; styling previews change these without touching carGarage.
    /// </summary>
    private int colorID;
    private int vinylID;
    private int wheelID;
    private bool vinylSet;
    private bool show;     
    /// <summary>
    /// Static guard so a second hood press while the open or close tween runs is ignored; EndMoving
    /// clears it.
    /// </summary>
    private static bool mUnderhoodAnimationIsPlaying = false;
    /// <summary>
    /// Open-hood sprite kept across scene instances for the CarFront closing animation.
    /// </summary>
    public static Texture2D openCarImage = null;    

    private void Start()
    {
        if (this.sceneType == GarageSceneType.CarFront)
        {
            mGarageFrontBackTexture = (Texture2D)textureBack.mainTexture;
        }
        // When the current scene is chat, party or lottery, the loader fade is hidden as soon as
        // this view starts rather than after an image composite.
        if ((ListGUI.curScene == GarageSceneType.Chat) || (ListGUI.curScene == GarageSceneType.Party) ||
            (ListGUI.curScene == GarageSceneType.Lottery))
        {
            GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide, new object[0]);
        }
        if (this.textureGraffiti != null)
        {
            // The graffiti source widgets stay hidden; OnGraffitiImageLoaded blends their images
            // into textureBack instead.
            this.textureGraffiti.transform.parent.gameObject.SetActive(false);
        }
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.CarCurrentUpdated:
                // Only the instance for the active scene reacts, so inactive instances start no
                // downloads.
                if (this.sceneType != ListGUI.curScene)
                {
                    break;
                }
                // The shop view shows shop images and ignores the player's own car.
                if (this.sceneType != GarageSceneType.CarShop)
                {
                    this.CheckCarImage((DC_CarData)args[0]);
                    // Viewing a friend's car announces the friend garage, and graffiti is
                    // refreshed so the CarFront background shows that owner's drawing.
                    if (Player.curFriend != null)
                    {
                        GameEventDispatcher.GameEvent(ClientEvent.FriendGarageEnter, new object[0]);
                    }
                    GameEventDispatcher.GameEvent(ClientEvent.GraffitiUpdate, new object[0]);
                }
                break;

            case ClientEvent.CarShopCarSelect:
                if (this.sceneType != GarageSceneType.CarShop)
                {
                    break;
                }
                // Only a different shop entry resets the view, and carGarage is cleared so no
                // garage car is tracked. The image reloads only when the model differs, since two
                // entries can share one carID: entries 11 and 12 both with carID 5 load the image
                // once.
                if ((this.carShop == null) || (this.carShop.id != ((DC_ShopCar)args[0]).id))
                {
                    this.carGarage = null;
                    this.carShop = (DC_ShopCar)args[0];
                    if (this.modelID != this.carShop.attrs.carID)
                    {
                        this.modelID = this.carShop.attrs.carID;
                        this.LoadCarShopImage();
                    }
                }
                break;

            case ClientEvent.StylingColorView:
                // Styling previews reload only the changed part and only when its id changes; the
                // saved car data stays as it was.
                if (this.sceneType != GarageSceneType.Styling || colorID == (int) args[0])
                {
                    break;
                }
                this.colorID = (int) args[0];
                this.LoadCarImage();
                break;
            
            case ClientEvent.StylingDiskView:
                if ((this.sceneType != GarageSceneType.Styling) || (this.wheelID == (int)args[0]))
                {
                    break;
                }
                this.wheelID = (int)args[0];
                this.LoadWheelImage();
                break;

            case ClientEvent.GraffitiUpdate:
                if (this.sceneType != GarageSceneType.CarFront)
                {
                    break;
                }
                // Without a graffiti widget there is nothing to blend into.
                if (textureGraffiti == null)
                {
                    return;
                }
                this.LoadGraffitiImage();
                break;
        }
    }
    
    /// <summary>
    /// Compares the incoming car with the one last loaded and starts downloads only for parts that
    /// differ. A new model, or the first call while carGarage is a fresh DC_CarData, makes the
    /// incoming object carGarage and reloads body, wheels and vinyl; otherwise color, disk and
    /// vinyl are updated field by field. A null car or missing car widget only hides the loader
    /// fade, so the screen is not left covered.
    /// </summary>
    private void CheckCarImage(DC_CarData newCar)
    {
        if ((newCar != null) && (this.textureCar != null))
        {
            if (this.carGarage == null)
            {
                this.carGarage = new DC_CarData();
            }
            if (this.carGarage.modelID != newCar.modelID)
            {
                this.carGarage = newCar;
                this.colorID = newCar.colorID;
                this.wheelID = newCar.diskID;
                this.LoadCarImage();
                this.LoadWheelImage();
                this.LoadVinylImage();
            }
            else
            {
                if (this.carGarage.colorID != newCar.colorID)
                {
                    this.carGarage.colorID = newCar.colorID;
                    this.colorID = newCar.colorID;
                    this.LoadCarImage();
                }
                if (this.carGarage.diskID != newCar.diskID)
                {
                    this.carGarage.diskID = newCar.diskID;
                    this.wheelID = newCar.diskID;
                    this.LoadWheelImage();
                }
                if (this.carGarage.vinylID != newCar.vinylID)
                {
                    // vinylSet is copied only together with a changed vinylID; LoadVinylImage
                    // reads it to choose between the empty texture and a download.
                    this.carGarage.vinylSet = newCar.vinylSet;
                    this.carGarage.vinylID = newCar.vinylID;
                    this.LoadVinylImage();
                }
                return;
            }
        }
        else
        {
            GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide, new object[0]);
        }
    }

    /// <summary>
    /// Requests the body sprite for the loaded model in this view and the current color;
    /// CarImageLoaded passes it on to CheckImages.
    /// </summary>
    private void LoadCarImage()
    {
        this.imageCar = new DataImage();
        string url = CyroNor.TunerLife.AppConfig.GetCarSpritePath(this.carGarage.modelID, this.carView, this.colorID, false);
        ImageLoader.Load(url, CarImageLoaded);
    }

    private void CarImageLoaded(DataImage data)
    {
        this.imageCar = data;
        this.CheckImages();
    }

    private void LoadWheelImage()
    {
        this.imageWheels = new DataImage();
        // Only these views download wheels; the others, such as CarFront, whose shader draws no
        // wheels, and CarUnder, get a 2×2 texture so the wheel check in CheckImages passes without
        // a download.
        if (((this.sceneType == GarageSceneType.CarAngle) || (this.sceneType == GarageSceneType.CarSide)) || ((this.sceneType == GarageSceneType.Styling) || (this.sceneType == GarageSceneType.VinylsSide)) || ((this.sceneType == GarageSceneType.VinylsAngle) || (this.sceneType == GarageSceneType.VinylsFront)))
        {
            string url = CyroNor.TunerLife.AppConfig.GetWheelsSpritePath(this.carGarage.modelID, this.carView, this.wheelID, false);
            ImageLoader.Load(url, WheelImageLoaded);
        }
        else
        {
            this.imageWheels.texture = new Texture2D(2, 2);
        }
    }

    private void WheelImageLoaded(DataImage data)
    {
        this.imageWheels = data;
        this.CheckImages();
    }

    private void LoadVinylImage()
    {
        this.imageVinyls = new DataImage();
        // With no vinyl applied, or in the under view, the empty material texture is used so
        // CheckImages still has a vinyl texture to blend.
        if (!this.carGarage.vinylSet || (this.sceneType == GarageSceneType.CarUnder))
        {
            this.imageVinyls.texture = Resources.Load<Texture2D>("UI/Materials/empty");
        }
        else
        {
            // Vinyl images are stored per view: front views use 2, angle views 3, and side views
            // including Styling 4; any other scene keeps 0.
            int numberView = 0;
            switch (this.sceneType)
            {
                case GarageSceneType.CarFront:
                    numberView = 2;
                    break;

                case GarageSceneType.CarAngle:
                    numberView = 3;
                    break;

                case GarageSceneType.CarSide:
                    numberView = 4;
                    break;

                case GarageSceneType.Styling:
                    numberView = 4;
                    break;

                case GarageSceneType.VinylsSide:
                    numberView = 4;
                    break;

                case GarageSceneType.VinylsAngle:
                    numberView = 3;
                    break;

                case GarageSceneType.VinylsFront:
                    numberView = 2;
                    break;
            }
            DC_User userInfo = null;
            // In a friend's garage the vinyl is fetched under the friend's UID, otherwise under
            // the player's.
            if (Player.curFriend == null)
            {
                userInfo = Player.Data;
            }
            else
            {
                userInfo = Player.curFriend;
            }

            string url = CyroNor.TunerLife.AppConfig.GetVinylImagePath(userInfo.userInfo.infoUID.ToString(), this.carGarage.vinylID, numberView);
            ImageLoader.Load(url, VinylImageLoaded);
        }
    }

    private void VinylImageLoaded(DataImage data)
    {
        this.imageVinyls = data;
        this.CheckImages();
    }

    /// <summary>
    /// Runs after every part load and does nothing until body, vinyl and wheel images all have
    /// textures, so only the last of the three callbacks produces the picture. It then shows one of
    /// three results: the stored open-hood image with the closing tween, the raw under-view sprite,
    /// or a shader composite.
    /// </summary>
    private void CheckImages()
    {
        if ((((this.imageCar != null) && (this.imageVinyls != null)) && (this.imageWheels != null)) && ((this.imageCar.texture != null) && (this.imageVinyls.texture != null)))
        {
            if (this.imageWheels.texture != null)
            {
                this.textureVinyls.gameObject.SetActive(false);
                this.textureWheels.gameObject.SetActive(false);

                // Back on CarFront after the under view, the open-hood image is shown and the
                // scale tween runs in reverse to close the hood.
                if (GarageScene.underSet && (this.sceneType == GarageSceneType.CarFront))
                {
                    this.textureCar.mainTexture = GarageScene.openCarImage;
                    this.GetComponent<TweenScale>().PlayReverse();
                    this.GetComponent<TweenScale>().ResetToBeginning();
                }
                else if (this.sceneType == GarageSceneType.CarUnder)
                {
                    this.textureCar.mainTexture = imageCar.texture;
                    // Marks that the under view was reached, which changes how the next CarFront
                    // CheckImages and EndMoving behave.
                    GarageScene.underSet = true;
                }
                else
                {
                    Material material;
                    // CarFront blends body and vinyl only; the other views also pass the wheel
                    // texture.
                    if (this.sceneType == GarageSceneType.CarFront)
                    {
                        material = new Material(Shader.Find("Custom/GarageCarNoWheels2"));
                    }
                    else
                    {
                        material = new Material(Shader.Find("Custom/GarageCar2"));
                        material.SetTexture("_WheelTexture", this.imageWheels.texture);
                    }
                    material.SetTexture("_BodyTexture", this.imageCar.texture);
                    material.SetTexture("_VinylTexture", this.imageVinyls.texture);

                    // The target matches the body sprite size, so a 1024×512 body gives a 1024×512
                    // composite with a 24-bit depth buffer, and it is cleared to transparent so
                    // areas the shader leaves alone stay see-through.
                    RenderTexture rt = new RenderTexture(this.imageCar.texture.width, this.imageCar.texture.height, 24);
                    RenderTexture.active = rt;
                    GL.Clear(true, true, new Color(0f, 0f, 0f, 0f));
                    Graphics.Blit(null, rt, material);
                    RenderTexture.active = null;
                    // The material is needed only for this one draw.
                    Destroy(material);

                    this.textureVinyls.gameObject.SetActive(false);
                    this.textureWheels.gameObject.SetActive(false);
                    // The previous composite is released as the new one takes its place.
                    if (this.textureCar.mainTexture is RenderTexture)
                    {
                        Destroy(this.textureCar.mainTexture);
                    }
                    this.textureCar.mainTexture = rt;
                }

                // The loader fade is hidden only once a picture has been placed.
                GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide, new object[0]);
            }
        }
    }

    private void LoadCarShopImage()
    {
        // The loading icon appears only while the loader fade panel is invisible, so it is not
        // drawn alongside the fade.
        if (UnityEngine.Object.FindObjectOfType<LoaderFade>().panel.alpha == 0f)
        {
            this.iconLoading.SetActive(true);
        }
        String carShopSpritePath = CyroNor.TunerLife.AppConfig.ClientPath + CARSHOP_IMAGE_PATH.Replace("%model%", this.modelID.ToString());
        ImageLoader.Load(carShopSpritePath, CarShopImageLoaded);
    }
    
    private void CarShopImageLoaded(DataImage data)
    {
        this.iconLoading.SetActive(false);
        this.textureCar.mainTexture = data.texture;
        GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide, new object[0]);
    }

    /// <summary>
    /// Starts opening the hood: downloads the open sprite for the current model and color, and
    /// CarOpenLoaded shows it and plays the scale tween forward. carGarage must already be set,
    /// since its modelID picks the sprite.
    /// </summary>
    public void SetUnderhood()
    {
        if (mUnderhoodAnimationIsPlaying)
            return;

        mUnderhoodAnimationIsPlaying = true;
        this.iconLoading.SetActive(true);
        this.imageCar = new DataImage();
        string url = CyroNor.TunerLife.AppConfig.GetCarSpritePath(this.carGarage.modelID, "open", this.colorID, false);
        ImageLoader.Load(url, this.CarOpenLoaded);
    }

    private void CarOpenLoaded(DataImage data)
    {
        this.soundOpenHood.Play();
        this.iconLoading.SetActive(false);
        this.textureCar.mainTexture = data.texture;
        this.textureVinyls.gameObject.SetActive(false);
        // Stored statically so the CarFront instance can show it again while closing the hood.
        GarageScene.openCarImage = data.texture;
        base.GetComponent<TweenScale>().PlayForward();
    }

    /// <summary>
    /// Clears the animation guard, then either finishes closing, when underSet is true, by playing
    /// the close sound, resetting underSet and rebuilding the normal composite, or, after opening,
    /// asks for the CarUnder scene.
    /// </summary>
    public void EndMoving()
    {
        mUnderhoodAnimationIsPlaying = false;
        if (GarageScene.underSet)
        {
            this.soundCloseHood.Play();
            GarageScene.underSet = false;
            this.CheckImages();
            GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide, new object[0]);
        }
        else
        {
            GameEventDispatcher.GameEvent(ClientEvent.SceneSet, new object[] { GarageSceneType.CarUnder });
        }
    }

    /// <summary>
    /// Raises CarFront under the same guard as SetUnderhood, so hood presses are ignored until
    /// EndMoving clears it.
    /// </summary>
    public void SetFront()
    {
        if (mUnderhoodAnimationIsPlaying)
            return;

        mUnderhoodAnimationIsPlaying = true;
        GameEventDispatcher.GameEvent(ClientEvent.SceneSet, new object[] { GarageSceneType.CarFront });
    }

    /// <summary>
    /// Skips reloading when the car is already fully faded in or no model has been set.
    /// </summary>
    public void LoadImage()
    {
        if ((this.carAlpha.alpha == 1f) || (this.modelID == 0))
        {
            return;
        }
        if (this.sceneType == GarageSceneType.CarShop)
        {
            this.LoadCarShopImage();
        }
        else
        {
            this.LoadCarImage();
        }
    }

    /// <summary>
    /// Builds the graffiti URL from the friend's UID when visiting, otherwise from the local
    /// Player's, which is looked up once and cached.
    /// </summary>
    private void LoadGraffitiImage()
    {
        if (this.player == null)
        {
            this.player = UnityEngine.Object.FindObjectOfType<Player>();
        }
        int uid = (Player.curFriend != null) ? Player.curFriend.userInfo.infoUID : this.player.userInfo.infoUID;
        // The UID is grouped into folders of 10000 by integer division before the float cast: UID
        // 123456 gives 12/123456_0.
        string imageName = Mathf.FloorToInt((float)(uid / 10000)) + "/" + uid + "_0";
        string url = CyroNor.TunerLife.AppConfig.UploadServerAddress + IMAGE_PATH.Replace("%image%", imageName) + Global.AntiCacheURLSuffix;
        ImageLoader.Load(url, OnGraffitiImageLoaded, textureGraffiti, true);
    }

    private void OnGraffitiImageLoaded(DataImage data)
    {
        if ((textureBack != null) && (mGarageFrontBackTexture != null) && (textureGraffiti != null))
        {
            // An image 2 pixels wide or less counts as no graffiti, and the widget is hidden.
            if (data.texture.width <= 2)
            {
                textureGraffiti.gameObject.SetActive(false);
            }
            else
            {
                Material material = new Material(Shader.Find("Custom/Graffiti2"));
                material.SetTexture("_BackTex", mGarageFrontBackTexture);
                material.SetTexture("_MainTex", data.texture);

                // Centers the graffiti horizontally: a 1024-wide background and a 512-wide
                // graffiti give an offset of 256.
                material.SetTextureOffset("_MainTex", new Vector2((mGarageFrontBackTexture.width - data.texture.width)*0.5f,0));
                
                material.SetTexture("_MaskTex", this.textureGraffitiMask.mainTexture);

                RenderTexture rt = new RenderTexture(mGarageFrontBackTexture.width, mGarageFrontBackTexture.height, 24);
                RenderTexture.active = rt;
                GL.Clear(true, true, new Color(0f, 0f, 0f, 0f));
                Graphics.Blit(null, rt, material);
                RenderTexture.active = null;
                Destroy(material);

                textureGraffiti.gameObject.SetActive(false);
                textureGraffitiMask.gameObject.SetActive(false);
                // The previous composite is released as the new one takes its place; the original
                // background is a Texture2D and stays.
                if (textureBack.mainTexture is RenderTexture)
                {
                    Destroy(textureBack.mainTexture);
                }
                textureBack.mainTexture = rt;
            }
        }
    }

    /// <summary>
    /// Downloads an image into a UITexture with WWW, registering the request through LoadingAdd. On
    /// success it decodes into a new texture, replaces the old one, resizes the widget to the image
    /// and, for the car widget, fades it in; on error it hides the widget and logs the URL.
    /// </summary>
    private IEnumerator WaitForLoadTexture(string url, UITexture uiTexture)
    {
        WWW loader = new WWW(url);
        GameEventDispatcher.GameEvent(ClientEvent.LoadingAdd, new object[] { loader });
        yield return loader;

        if (loader.error == null)
        {
            Texture2D texture = new Texture2D(2, 2);
            loader.LoadImageIntoTexture(texture);
            loader.Dispose();
            DestroyImmediate(uiTexture.mainTexture, true);
            uiTexture.mainTexture = texture;
            uiTexture.width = texture.width;
            uiTexture.height = texture.height;
            uiTexture.gameObject.SetActive(true);
            if ((this.carAlpha != null) && (uiTexture == this.textureCar))
            {
                this.carAlpha.PlayForward();
            }
        }
        else
        {
            uiTexture.gameObject.SetActive(false);
            Debug.Log("Error loader :" + url);
        }
    }

    public void GraffitiEditShow()
    {
        GameEventDispatcher.GameEvent(ClientEvent.GraffitiEditShow, new object[] { });
    }
}
