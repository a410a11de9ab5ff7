/*
 * Sets up the main menu scene. Start flags the menu as on, runs the shared init, creates the menu
 * text objects, loops both sound sources and attaches two atlas planes to tunnel segments. It then
 * starts a screen fade and a clock coroutine. MessagesInit runs before the UpdateText calls in
 * Start and Timer, which write into the text objects it creates. Regaining application focus
 * repeats the online check.
 */
using UnityEngine;
using System.Collections;

public class Menu : MonoBehaviour
{
    ////////////////////////////////////////////
    //
    // Variables
    //
    //
    
    private Transform tunnelRing;
    /// <summary>
    /// tunnelCap is atlas frame 58 on tunnel segment 12; tunnelRing is frame 59 on segment 6.
    /// </summary>
    private Transform tunnelCap;
    private bool firstTimeLoad;
    
    ////////////////////////////////////////////
    //
    // Methods
    //
    //
    
    private void MessagesInit()
    {
        // Primes the digit and lowercase glyphs before any text object is built.
        FlyingText.PrimeText("0123456789abcdefghijklmnopqrstuvwxyz");
        // Only the title and the system time go through AspectCorrect, pinning them to the top
        // corners; the centre texts use fixed positions.
        Global.msg.CreateTextObject(MessageType.GameTitle, Global.tool.AspectCorrect(new Vector3(-0.24f, 0.162f, 0.2f)), 0.5f, TextAnchor.UpperLeft);
        Global.msg.CreateTextObject(MessageType.TrackAuthor, new Vector3(-0f, 0.05f, 0.19f), Global.snd.track.nameScale, TextAnchor.LowerCenter);
        Global.msg.CreateTextObject(MessageType.TrackName, new Vector3(-0f, 0.055f, 0.2f), 0.7f, TextAnchor.UpperCenter);      
        Global.msg.CreateTextObject(MessageType.TrackRecordTitle, new Vector3(-0f, -0.04f, 0.2f), 0.7f, TextAnchor.UpperCenter);
        Global.msg.CreateTextObject(MessageType.TrackRecord, new Vector3(-0f, -0.055f, 0.2f), 1f, TextAnchor.UpperCenter);
        Global.msg.CreateTextObject(MessageType.Accuracy, new Vector3(0f, -0.08f, 0.2f), 0.6f, TextAnchor.UpperCenter);  
        Global.msg.CreateTextObject(MessageType.SystemTime, Global.tool.AspectCorrect(new Vector3(+0.24f, 0.162f, 0.2f)), 0.5f, TextAnchor.UpperRight);
        Global.msg.CreateTextObject(MessageType.Note, new Vector3(0, -0.135f, 0.2f), 0.5f, TextAnchor.MiddleCenter);
    }
    
    IEnumerator Timer()
    {
        // Starting empty makes the first comparison differ, so the clock is written on the first
        // pass.
        string timePrev = string.Empty;
        
        while (true)
        {
            // The format gives 24-hour time with a spaced colon, for example "14 : 05", so the
            // text changes at most once a minute.
            string timeCurrent = string.Format("{0:HH : mm}", System.DateTime.Now);
            if (timePrev != timeCurrent)
            {
                Global.msg.UpdateText(MessageType.SystemTime, timeCurrent, FlyingText.defaultColor * 0.7f);
                timePrev = timeCurrent;
            }
            // Polling every two seconds means the shown minute can trail the real clock by up to
            // about two seconds.
            yield return new WaitForSeconds(2.0f);
        }
    }
    
    void OnApplicationFocus(bool _focus)
    {
        if (_focus)
        {
            Global.use.OnlineCheck();
        }
    }
    
    void Start()
    {      
        Global.use.menuIsOn = true;
        Global.hud.menuType = MenuType.Main;
        // Only the stored preference is written; the in-memory flag is left unchanged here.
        if (!Global.use.startupCanBePassed)
        {            
            PlayerPrefs.SetInt("startupCanBePassed", 1);
        }        
        Global.use.OnlineCheck();
        
        Global.use.sceneType = SceneType.Menu;
        Global.use.Init();
        MessagesInit();

        Global.snd.src[0].loop = true;
        Global.snd.src[1].loop = true;

        // The cap is a lighter plane at scale 2.5 on segment 12, and the ring a darker one at
        // scale 5 on segment 6, so the tunnel segment array needs at least 13 entries.
        tunnelCap = (Transform)Instantiate(Global.tunnel.tunnelPlanePrefab, Vector3.zero, Quaternion.identity);
        tunnelCap.GetComponent<AtlasPlane>().Process(58, new Color(0.7f, 0.7f, 0.7f));
        tunnelCap.localScale = new Vector3(2.5f, 2.5f, 1);
        Global.tool.ToParent(tunnelCap, Global.tunnel.seg[12].t);
        
        tunnelRing = (Transform)Instantiate(Global.tunnel.tunnelPlanePrefab, Vector3.zero, Quaternion.identity);
        tunnelRing.GetComponent<AtlasPlane>().Process(59, new Color(0.5f, 0.5f, 0.5f));
        tunnelRing.localScale = new Vector3(5f, 5f, 1);
        Global.tool.ToParent(tunnelRing, Global.tunnel.seg[6].t);       
        
        // The fade is started but not awaited, so the title and track texts below are set while it
        // runs.
        StartCoroutine(Global.hud.ScreenFadeAndLoad(EaseType.Out, 0.5f));
        Global.msg.UpdateText(MessageType.GameTitle, "DubSlider v" + Global.use.config.version, FlyingText.defaultColor * 0.7f);        
        Global.use.TrackTextUpdate(1);
        
        StartCoroutine(Timer());
    }
}
