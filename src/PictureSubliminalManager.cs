/*
 * Cycles a pool of PictureSubliminal objects parented to the main camera and shows the next one
 * with a random texture, position and eye every Interval seconds. Textures come either from a
 * Resources folder at Start when OverrideForHardcoded is set, or from image files passed to
 * LoadSubliminalPictures, which then builds the pool. Running starts only once at least one
 * texture is loaded. SetSubliminalSettings overwrites the timing, opacity and scale values that
 * each show copies onto its picture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;

public class PictureSubliminalManager : MonoBehaviour
{
    public List<Texture> textures;
    public List<PictureSubliminal> SublimPics;
    public GameObject SublimPicPrefab;
    public string resourcePath = "SubliminalPics";
    public float Interval = 1.0f;
    public int SublimPicsToSpawn = 1;
    public float FadeInTime = 0.1337f;
    public float FadeOutTime = 0.1337f;

    public float StayTime = 0.1337f;
    public float StayTimeMin = -1f;
    public float StayTimeMax = -1f;
    public float MaxAlpha = 1.0f;

    public float minScale = 1.0f;
    public float maxScale = 2.0f;
    
    public int DebugIndex;
    public bool DebugTrigger;

    private int currentSublimIndex;

    private float countDown;

    public bool OverrideForHardcoded;

    private bool running;

    void Start()
    {
        if (OverrideForHardcoded)
        {
            SpawnSublimanalPictures();

            countDown = Interval;

            try
            {
                // Resources are loaded only when no textures were assigned; assigned ones are
                // kept.
                if (textures == null || textures.Count == 0)
                {
                    textures = new List<Texture>();
                    var loadedTextures = Resources.LoadAll(resourcePath, typeof(Texture)).Cast<Texture>();
                    foreach (var texture in loadedTextures)
                    {
                        Debug.Log(texture.name);
                        textures.Add(texture);
                    }
                }

                if (textures.Count > 0)
                {
                    running = true;
                }

            }
            catch (Exception e)
            {
                Debug.Log("Proper Method failed with the following exception: ");
                Debug.Log(e);
            }
        }
    }

    void Update()
    {
        if (!running)
        {
            return;
        }
        countDown -= Time.deltaTime;
        if (countDown < 0)
        {
            // Adding Interval rather than resetting keeps the average rate when a frame
            // overshoots; e.g. Interval 1 and countDown −0.02 give 0.98.
            countDown += Interval;
            ShowNextSublim();
        }
        else if (DebugTrigger)
        {
            // The debug trigger is checked only on frames where the timer did not fire; the pool
            // grows first, so the extra show does not reuse a picture that is still visible.
            DebugTrigger = false;
            CheckAndIncreasePoolSize();
            ShowNextSublim();
        }
    }

    // necessary hack for old recordings that have huge times for individual sublimnals but a quick in/out animation
    private void CheckAndIncreasePoolSize()
    {
        // E.g. fadeIn 0.1, fadeOut 0.1, a maximum stay of 5 and Interval 1 give 5.2 pictures per
        // interval, so a smaller pool grows to 6.
        float timePerSubliminal = FadeInTime + FadeOutTime + Mathf.Max(StayTimeMax, StayTime);
        float SubliminalsInAnInterval = timePerSubliminal / Interval;

        if ((int)(SubliminalsInAnInterval + 1) > SublimPicsToSpawn)
        {
            SublimPicsToSpawn = (int)(SubliminalsInAnInterval + 1);
            SpawnSublimanalPictures();
        }
    }

    public void LoadSubliminalPictures(string[] allPicPaths)
    {
        StartCoroutine(LoadSubliminalPicturesAsync(allPicPaths));

    }
    IEnumerator LoadSubliminalPicturesAsync(string[] allPicPaths)
    {
        textures = new List<Texture>();
        for (var i = 0; i < allPicPaths.Length; i++)
        {
            // LoadImage resizes the 2×2 placeholder to the image's size; one file is loaded per
            // frame, and a read that throws ends the coroutine before the pool is built.
            var pngdata = File.ReadAllBytes(allPicPaths[i]);
            var tex = new Texture2D(2, 2);
            tex.LoadImage(pngdata);

            textures.Add(tex);
            yield return null;
        }
        countDown = Interval;
        if (textures.Count > 0)
        {
            // The pool never exceeds the texture count; e.g. 3 textures with 5 requested gives 3.
            SublimPicsToSpawn = Math.Min(textures.Count, SublimPicsToSpawn);
            SpawnSublimanalPictures();
            running = true;
        }
        else
        {
            running = false;
        }
        yield return null;
    }

    public void SetSubliminalSettings(Session.SubliminalSettings settings)
    {
        FadeInTime = settings.FadeInTime;
        FadeOutTime = settings.FadeOutTime;
        StayTimeMin = settings.StayMin;
        StayTimeMax = settings.StayMax;
        MaxAlpha = settings.MaxOpacity;
        Interval = settings.Interval;
        minScale = settings.ScaleMin;
        maxScale = settings.ScaleMax;
    }

    private void ShowNextSublim()
    {
        // Expects the pool to hold at least SublimPicsToSpawn pictures and textures to be
        // non-empty.
        SublimPics[currentSublimIndex].transform.localPosition = NewRandomSubliminalPosition();
        SublimPics[currentSublimIndex].SetTexture(textures[UnityEngine.Random.Range(0, textures.Count)]);

        // With an XR device present, about half the pictures go to one randomly chosen eye's
        // layer; the rest use layer 0.
        if (XRDevice.isPresent && UnityEngine.Random.value < 0.5)
        {
            SublimPics[currentSublimIndex].gameObject.layer = UnityEngine.Random.value < 0.5 ? LayerMask.NameToLayer("LeftEye") : LayerMask.NameToLayer("RightEye");
        }
        else
        {
            SublimPics[currentSublimIndex].gameObject.layer = 0;
        }

        float randomStayTime = StayTime;

        // if there's a specific min stay time sent through script, use this over the default/loaded stay time
        if (StayTimeMin > 0)
        {
            randomStayTime = UnityEngine.Random.Range(StayTimeMin, StayTimeMax);
        }

        SublimPics[currentSublimIndex].FadeInTime = FadeInTime;
        SublimPics[currentSublimIndex].FadeOutTime = FadeOutTime;
        SublimPics[currentSublimIndex].MaxAlpha = MaxAlpha;
        SublimPics[currentSublimIndex].StayTime = randomStayTime;
        SublimPics[currentSublimIndex].minScale = minScale;
        SublimPics[currentSublimIndex].maxScale = maxScale;

        SublimPics[currentSublimIndex].Appear();

        currentSublimIndex++;

        // The index wraps at SublimPicsToSpawn rather than at the list length, so pool entries
        // beyond it go unused.
        if (currentSublimIndex >= SublimPicsToSpawn)
        {
            currentSublimIndex = 0;
        }
    }

    private static Vector3 NewRandomSubliminalPosition()
    {
        // x lies in [−2, 2], z in [5, 7] and y in [1, 3] with a random sign, so a picture never
        // sits within one unit of the camera's horizontal plane.
        var newSubliminalPosition = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(5f, 7f));
        // Integer Range excludes its maximum, so this yields 0 or 1.
        if (UnityEngine.Random.Range(0, 2) == 1)
        {
            newSubliminalPosition.y = -newSubliminalPosition.y;
        }

        return newSubliminalPosition;
    }

    private void SpawnSublimanalPictures()
    {
        if (SublimPics == null)
        {
            SublimPics = new List<PictureSubliminal>(SublimPicsToSpawn);
        }

        // Only missing pictures are created, so calling this again after raising SublimPicsToSpawn
        // extends the pool.
        for (var i = SublimPics.Count; i < SublimPicsToSpawn; i++)
        {
            var sublim = TorradorSceneManager.GetInstance().InstantiateSceneObject(SublimPicPrefab);

            // Parenting to the camera keeps the pictures fixed in view as the head moves.
            sublim.transform.SetParent(Camera.main.transform);
            sublim.transform.localPosition = new Vector3(UnityEngine.Random.Range(-2, 2), UnityEngine.Random.Range(-2, 2), 6);
            sublim.transform.localRotation = Quaternion.identity;

            SublimPics.Add(sublim.GetComponent<PictureSubliminal>());
        }
    }
}
