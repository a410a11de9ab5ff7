/*
 * Runs the startup scene. Start runs the shared init as a Startup scene, loops both sound sources,
 * clears the skip flag, stores track 0 and starts the sequence. The sequence fades in and shows a
 * back-to-menu button when startupCanBePassed holds. It then steps through numOfSecuenceButtons
 * phases in order, showing the skip button with each phase's key, and finally loads scene 1.
 */
using UnityEngine;
using System.Collections;

public class Startup : MonoBehaviour
{
    ////////////////////////////////////////////
    //
    // Consts
    //
    //

    // constant config
    private const float SequenceWaitTime = 4;
    
    ////////////////////////////////////////////
    //
    // Variables
    //
    //  
    
    // public
    
    public int numOfSecuenceButtons = 4;

    void MessagesInit()
    {
        FlyingText.PrimeText("0123456789abcdefghijklmnopqrstuvwxyz");     
    }    
   
    IEnumerator SequencePhase(int _key)
    {        
        Global.hud.SetStatusWithKey(ButtonType.Skip, ButtonStatus.Active, _key);
        
        float timer = 0;
        
        // A phase ends when the skip flag is set or after 4 seconds; the timeout sets the flag
        // itself and hides the button.
        while (!Global.use.skipButtonHasPressed)
        {
            timer += Time.deltaTime;
                      
            if (timer > SequenceWaitTime)
            {
                Global.use.skipButtonHasPressed = true;
                
                Global.hud.SetStatusWithKey(ButtonType.Skip, ButtonStatus.Hidden, _key, false);
            }
            
            yield return 0;
        }
        // The flag is cleared so the next phase starts waiting again, followed by a half-second
        // pause.
        Global.use.skipButtonHasPressed = false;
        yield return new WaitForSeconds(0.5f);
    }
    
    IEnumerator StartupSequence()
    {
        int counter = 0;

        yield return StartCoroutine(Global.hud.ScreenFadeAndLoad(EaseType.Out, 0.5f));
        
        if (Global.use.startupCanBePassed)
        {            
            Global.hud.SetStatus(ButtonType.BackToMenu, ButtonStatus.Active, true);            
        }        
        
        while (counter < numOfSecuenceButtons)
        {
            // Each phase is yielded, so phases run one after another with keys 0 to
            // numOfSecuenceButtons − 1.
            yield return StartCoroutine(SequencePhase(counter));

            counter++;
        }
        
        if (Global.use.startupCanBePassed)
        {            
            Global.hud.SetStatus(ButtonType.BackToMenu, ButtonStatus.Hidden);
        }
        
        yield return new WaitForSeconds(0.5f);

        // Loads the scene at build index 1.
        Application.LoadLevel(1);
    }
    
    void Start()
    {       
        Global.use.menuIsOn = true;
        Global.hud.menuType = MenuType.Startup;        
        Global.use.sceneType = SceneType.Startup;
        Global.use.Init();
        MessagesInit();
        
        Global.snd.src[0].loop = true;
        Global.snd.src[1].loop = true;
        
        Global.use.skipButtonHasPressed = false;
        PlayerPrefs.SetInt("track", 0);
        StartCoroutine(StartupSequence());
    }
}
