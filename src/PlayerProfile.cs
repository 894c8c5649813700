/*
 * Handles Facebook sign-in and caches the signed-in user's name and picture in the static
 * profileData. Awake initialises the SDK, and once init completes any existing session is logged
 * out. SignIn requests read permissions; a successful login fires two Graph API requests whose
 * callbacks fill profileData's name and sprite. profileData.complete turns true only after both
 * setters have run, since each setter raises its own flag.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

public class PlayerProfile : MonoBehaviour
{
    private static bool _signingIn = false;
    
    /// <summary>
    /// A mutable struct kept in a static field; the callbacks assign through the field itself, so
    /// the flags stick rather than landing on a copy.
    /// </summary>
    public struct PlayerProfileData
    {
        private bool _gotName;
        private bool _gotImage;
        private string _name;
        private Sprite _profileSprite;

        public bool complete { get { return _gotName && _gotImage; } }
        public string name
        {
            get { return _name; }
            set
            {
                _name = value;
                _gotName = true;
            }
        }
        public Sprite profileSprite
        {
            get { return _profileSprite; }
            set
            {
                _profileSprite = value;
                _gotImage = true;
            }
        }
    }

    public static PlayerProfileData profileData;

    #region UI Elements

    public GameObject profileCardObj;
    public GameObject signInObj;
    #endregion    
    
    
    void Awake()
    {                
        FB.Init(OnInitComplete, OnHideUnity);
    }
    
    /// Log the user into Facebook
    public void SignIn()
    {
        // Does nothing before the SDK is initialised or when a session already exists.
        if (FB.IsInitialized)
        {
            if (!FB.IsLoggedIn)
            {
            _signingIn = true;
                FB.LogInWithReadPermissions(new List<string>(){ "public_profile", "email", "user_friends" }, HandleResult);
            }
        }
    }

    
    public void Update()
    {
    }
    
    private void OnInitComplete()
    {
        // Any session left from before is ended, so the user must sign in again through SignIn.
        if (FB.IsInitialized)
        {
            if(FB.IsLoggedIn)
            {
                FB.LogOut();
            }
        }
    }
    
    void OnHideUnity(bool isGameShown)
    {
    }


    protected void HandleResult(IResult result)
    {
        // Checked in order: an error, then a cancel, then a non-empty raw result taken as success;
        // every branch clears the signing-in flag.
        if (!string.IsNullOrEmpty(result.Error))
        {                        
            Debug.Log(result.Error);
            _signingIn = false;
        }
        else if (result.Cancelled)
        {
            Debug.Log(result.RawResult);
            _signingIn = false;
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            var dict = result.ResultDictionary;
            foreach (var key in dict.Keys)
            {
                Debug.Log(key);                
            }
            
            // The two requests are independent; nothing here orders their callbacks.
            FB.API("/me", HttpMethod.GET, ProfileInfoCallback);
            FB.API("/me/picture?type=large", HttpMethod.GET, ProfilePhotoCallback);

            _signingIn = false;
        }
        else
        {
            _signingIn = false;
        }
    }

    protected void ProfileInfoCallback(IResult result)
    {
        var dict = result.ResultDictionary;
        foreach (var key in dict.Keys)
        {
            Debug.Log(key + ": " + dict[key].ToString());
            // Every key is logged, but only "name" is stored.
            switch (key)
            {
                case "name":
                    profileData.name = (string)dict[key];
                    break;
            }
        }
    }

    void ProfilePhotoCallback(IGraphResult result)
    {
        // On an error or a missing texture the sprite is left unset and complete stays false;
        // otherwise the sprite spans the whole texture with a centred pivot.
        if (string.IsNullOrEmpty(result.Error) && result.Texture != null)
        {
            profileData.profileSprite = Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width, result.Texture.height), new Vector2(0.5f, 0.5f));
        }
    }

}
