/*
 * Builds and drives the player form: four anchors on a rotating root, joints between them, a quad
 * membrane mesh and an optional screen pointer. Init must run first, because it caches t, builds
 * the anchors and membrane, and ramps Global.use.velocity from 0 to velocityMax. Each LateUpdate
 * snaps the player to tunnel segment 4's position and segment 8's noise rotation. It then advances
 * any profile change, twists the anchor root from the first input, adds to distance, rewrites the
 * membrane from the anchor positions and, when enabled, moves the pointer. The profile is the
 * count of active anchors; a change fades through profileTransition toward profileGoal and resets
 * the game score modifier.
 */
using System.Collections;
using UnityEngine; 

public class Player : MonoBehaviour
{
    ////////////////////////////////////////////
    //
    // Consts
    //
    //

    // constant config
    private const int PlayerPositionRingNumber = 4;
    /// <summary>
    /// Segment 4's noiseRotation is also used to orient each active anchor's fx in
    /// ProfileProcessor.
    /// </summary>
    private const int PlayerRotationRingNumber = 8;
    /// <summary>
    /// Sizes the anchors, anchorAngles and membrane vertex arrays; the membrane triangulation in
    /// CreateMembrane assumes exactly four vertices.
    /// </summary>
    private const int MaxAnchorsCount = 4;
    private const float TwistSpeedLerpCoeff = 32;
    /// <summary>
    /// The depth at which screen points are turned into HUD camera world points, so the pointer and
    /// both line ends share one plane.
    /// </summary>
    private const float PointerPosOffsetZ = 0.5f;
    
    ////////////////////////////////////////////
    //
    // Variables
    //
    //

    // public

    [System.NonSerialized]
    public Transform t;
    public Material playerMaterial;
    
    [System.NonSerialized]
    public float velocityMax = 1;
    [System.NonSerialized]    
    public float pointRotationSpeed = 0.33f;
    [System.NonSerialized]
    public float swingRotationSpeed = 0.5f;
    public float swingStepScreenQuota = 0.06f;

    [System.NonSerialized]
    public int profile;
    /// <summary>
    /// profileTransition is 1 when idle; during a rebuild it holds the target of the current fade
    /// step, while profileGoal holds the final count.
    /// </summary>
    int profileTransition;
    int profileGoal;

    public GameObject anchorPrefab;
    
    [System.NonSerialized]
    public float anchorOffset;
    
    /// <summary>
    /// Parent of every anchor and fx transform; rotating it about z is the twist.
    /// </summary>
    private Transform anchorsRoot;
    private Anchor[] anchors;
    private Vector3 jointDirection;
    private Color membraneColor;
    public AnchorAngle[] anchorAngles;
    
    /// <summary>
    /// Rotated by each anchor's rotation and added to its membrane vertex, lifting the membrane
    /// corner off the anchor centre.
    /// </summary>
    private readonly Vector3 membraneOffset = new Vector3(0, 0.07f, 0);
    private GameObject membrane;
    private Mesh membraneMesh;
    private Vector3[] membraneVertices;
    private MeshFilter membraneMf;

    
    public bool debugFirstAnchor;
    
    /// <summary>
    /// True while a profile fade runs; it blocks SetProfile and disables every anchorAngles entry.
    /// </summary>
    public bool onProfileRebuild;
    /// <summary>
    /// Scaled time since the current fade step began, compared against gameFadeTimeDefault.
    /// </summary>
    private float rebuildCounter;

    [System.NonSerialized]
    public float distance;

    public int twistSign;
    public float twistSpeedGoal;
    private float twistSpeedCur;
    /// <summary>
    /// Set to 1 in Init and multiplied into twistAcceleration.
    /// </summary>
    private float resolutionFactor;
    private float twistAcceleration;

    bool rightPressed = false;
    bool leftPressed = false;

    Vector3 anchorOffsetPos;
    Vector3 membranePos;

    Sprite pointer, pointerLine;
    Vector3 pointerLineScale;
    Vector3 pointerHudPos, pointerLineWorldPos;
    
    public float angularVelocity;
    public float test;
    float fadeEaseValue;
    
    ////////////////////////////////////////////////
    //
    //  Debug
    //
    //
    
    ///Считает на сколько растянулись линии на круге для скайла углов
    float debugOffset;

    /// <summary>
    /// Puts the pointer sprite at the first input's screen position, then stretches and turns the
    /// line sprite so it runs from the pointer to the first anchor.
    /// </summary>
    void UpdatePointer()
    {                      
        pointerHudPos = Global.input.first.pos;
        pointerHudPos.z = PointerPosOffsetZ;        
        pointer.t.position = Global.hud.cam.ScreenToWorldPoint(pointerHudPos);
        
        // The anchor's world position is projected to the screen and brought back at the pointer's
        // depth, so its local y scale equals the on-plane distance between both ends.
        pointerLineWorldPos = Global.hud.cam.WorldToScreenPoint(anchors[0].t.position);
        pointerLineWorldPos.z = PointerPosOffsetZ;   
        pointerLineScale.y = Vector3.Distance(pointer.t.position, Global.hud.cam.ScreenToWorldPoint(pointerLineWorldPos));      
        
        pointerLine.t.position = pointer.t.position;
        pointerLine.t.localScale = pointerLineScale;
        
        // Maps the sprite's up axis onto the pointer-to-anchor direction, so the line must be
        // drawn along its local y.
        Quaternion rot = Quaternion.FromToRotation(Vector3.up, Global.hud.cam.ScreenToWorldPoint(pointerLineWorldPos) - pointer.t.position);           
        pointerLine.t.rotation = rot;
        
        // Alpha follows the input magnitude, so a magnitude of 0 leaves both sprites fully
        // transparent.
        Global.tool.MeshColor(pointer.mesh, new Color(0.5f, 0.5f, 0.5f, Global.input.first.magnitude));
        Global.tool.MeshColor(pointerLine.mesh, new Color(0.5f, 0.5f, 0.5f, Global.input.first.magnitude));
    }

    void UpdateMembrane()
    {
        for (int i = 0; i < MaxAnchorsCount; i++)
        {               
            // Vertex i takes anchor 3 − i, which reverses the order and with it the triangle
            // winding. Subtracting membranePos cancels the membrane object's fixed position, so
            // each vertex lands on its anchor in world space.
            membraneVertices[i] = anchors[MaxAnchorsCount - i - 1].t.position - membranePos + anchors[MaxAnchorsCount - i - 1].t.rotation * membraneOffset;
            
            MeshFilter mf = membrane.GetComponent<MeshFilter>();
            mf.mesh.vertices = membraneVertices;
        }
    }

    /// <summary>
    /// Builds a four-vertex, two-triangle mesh on its own object at membranePos with the player
    /// material. UpdateMembrane overwrites the vertices every frame.
    /// </summary>
    void CreateMembrane()
    {
        membrane = new GameObject("_membrane");
        membrane.transform.position = membranePos;
        
        membrane.AddComponent("MeshFilter");
        membrane.AddComponent("MeshRenderer");
        
        membrane.renderer.material = playerMaterial;
        
        membraneMesh = new Mesh();
        membraneVertices = new Vector3[MaxAnchorsCount];
                
        int[] t = new int[6];
        
        for (int i = 0; i < MaxAnchorsCount; i++)
        {
            // The starting vertices are unit-circle points (0,1), (1,0), (0,−1) and (−1,0), for i
            // = 0 to 3.
            membraneVertices[i] = new Vector3(Mathf.Sin(Mathf.PI * 2 * i / MaxAnchorsCount), Mathf.Cos(Mathf.PI * 2 * i / MaxAnchorsCount), 0);
        }
        
        int n = 0;
        // Fans the triangles from vertex 0 as (0,1,2) and (0,2,3), covering the quad.
        for (int i = 0; i < 2; i++) { t[n++] = 0; t[n++] = (i + 1); t[n++] = (i + 2); }

        membraneMesh.vertices = membraneVertices;               
        membraneMesh.triangles = t;  
        
        // Gives the mesh one color slot per vertex before MeshColor tints it.
        membraneMesh.colors32 = new Color32[4];
        membraneMesh.RecalculateBounds();
        
        MeshFilter mf = membrane.GetComponent<MeshFilter>();
        mf.mesh = membraneMesh;
        
        Global.tool.MeshColor(mf.mesh, membraneColor);
    }


    /// <summary>
    /// Lerps Global.use.velocity from _start to _goal over _timer seconds of scaled time. For
    /// example, with _timer = 3 and gameTimeScale = 1, counter reaches 1 after 3 seconds; with
    /// gameTimeScale = 0 the ramp pauses.
    /// </summary>
    IEnumerator Accelerator(float _start, float _goal, float _timer)
    {
        float counter = 0;
        while (counter < 1)
        {
            counter += Global.use.gameTimeScale * Time.deltaTime * (1 / _timer);
            Global.use.velocity = Mathf.Lerp(_start, _goal, Global.tool.FadeEase(counter, EaseType.Out));
            yield return 0;
        }
        // The last step can overshoot 1, so the goal is written exactly at the end.
        Global.use.velocity = _goal;
    }

    /// <summary>
    /// Creates the four anchors, tints them, parents them to anchorsRoot at the centre, then lays
    /// them out and builds the membrane.
    /// </summary>
    private void CreateForm()
    {
        anchorsRoot = new GameObject("_anchorRoot").transform;

        anchorAngles = new AnchorAngle[MaxAnchorsCount];

        for (int i = 0; i < anchorAngles.Length; i++)
        {
            anchorAngles[i] = new AnchorAngle();
        }

        anchors = new Anchor[MaxAnchorsCount];
        for (int i = 0; i < MaxAnchorsCount; i++)
        {
            GameObject gameObject = (GameObject)Instantiate(anchorPrefab);            
            anchors[i] = gameObject.GetComponent<Anchor>();
            anchors[i].Init();
            
            // membraneColor is also the base tint for the anchor fx in AnchorsProcessor, so it
            // must be set before the first profile fade.
            membraneColor = Global.tunnel.config.colorPlayer * 0.55f;
            
            Global.tool.MeshColor(anchors[i].t, Global.tunnel.config.colorPlayerAnchor);
            Global.tool.MeshGradient(anchors[i].joint, Global.tunnel.config.colorPlayerAnchor, Global.tunnel.config.colorPlayer);            
        }

        anchorsRoot.parent = transform;
        anchorsRoot.localPosition = Vector3.zero;

        for (int i = 0; i < MaxAnchorsCount; i++)
        {
            // set Anchor data
            anchors[i].index = i + 1;
            anchors[i].t.parent = anchorsRoot;
            anchors[i].t.localPosition = Vector3.zero;

            anchors[i].fx.parent = anchorsRoot;

            // A marker is kept only on the first anchor, and only when markFirstAnchor is set;
            // every other marker is destroyed.
            if (i == 0 && Global.use.config.markFirstAnchor)
            {          
                anchors[i].t.Find("marker").GetComponent<AtlasPlane>().Process(0, debugFirstAnchor ? Color.red : Global.tunnel.config.colorPlayer);
            }
            else
            {
                Destroy(anchors[i].t.Find("marker").gameObject);
            }


            if (debugFirstAnchor)
            {
                // Destroy takes effect at the end of the frame, so this Find still reaches markers
                // just queued for removal.
                anchors[i].t.Find("marker").localScale *= 2;
            }

        }

        // Uses anchorOffset as it stands now, so it must be set before Init.
        anchorOffsetPos = anchorOffset * Vector3.up;
        membranePos = 2 * Vector3.forward;

        // AnchorsInit needs anchorOffsetPos, and CreateMembrane needs membranePos, both set just
        // above.
        AnchorsInit();

        CreateMembrane();
    }

    public void UpdateTwistAcceleration()
    {
        // With resolutionFactor 1, a sensitivity of 0 gives 0.2 and a sensitivity of 1 gives 0.4.
        // Rotator reads only this cached value, so call this again after swipeSensitivity changes.
        twistAcceleration = resolutionFactor * (0.2f + 0.2f * Global.use.swipeSensitivity);
    }

    public void Init()
    {
        t = transform;

        resolutionFactor = 1;
        UpdateTwistAcceleration();

        // All three profile fields start at 1, which makes AnchorsInit lay out a single active
        // anchor.
        profile = 1;
        profileTransition = 1;
        profileGoal = 1;
       
        CreateForm();

        StartCoroutine(Accelerator(0, velocityMax, 3));
       
        pointer = new Sprite(Global.hud.t.Find("_pointer"));
        pointerLine = new Sprite(Global.hud.t.Find("_line"));
              
        // Without markFirstAnchor both sprites are destroyed, and LateUpdate skips UpdatePointer
        // under the same flag.
        if (Global.use.config.markFirstAnchor)
        {
            pointerLine.atlas.Process();
            pointerLineScale = pointerLine.t.localScale;
        }
        else
        {
            Destroy(pointer.t.gameObject);
            Destroy(pointerLine.t.gameObject);
        }
    }
    
    /////////////////////////////////////////////////
    //
    //   \ _ /
    //     >   Rotator
    //   / - \
    //

    private void Rotator()
    {
        if (Global.input.touchCount > 0)
        {
            debugOffset += Global.input.first.offset.magnitude;
        }
        else
        {
            debugOffset = 0;          
        }

        angularVelocity = 1;

        // Twist is twistAcceleration × input magnitude, signed by the input direction angle. For
        // example, 0.4 × 0.5 gives 0.2 degrees per frame, scaled by gameTimeScale, not by
        // deltaTime.
        twistSpeedGoal = twistAcceleration * Global.input.first.magnitude;
        
        // Speeds below 0.01 are cut to zero so faint input causes no drift.
        if (twistSpeedGoal < 0.01f)
        {
            twistSpeedGoal = 0;
        }
        
        twistSpeedGoal *= angularVelocity * Mathf.Sign(Global.input.first.directionAngle);

        anchorsRoot.Rotate(0, 0, Global.use.gameTimeScale * twistSpeedGoal);
        // Keeps the SwitchProfile button turned to the root's z angle.
        Global.hud.SetRotation(ButtonType.SwitchProfile, Quaternion.Euler(0, 0, anchorsRoot.eulerAngles.z));
    }
    
    /// <summary>
    /// Runs the same steps as Rotator.
    /// </summary>
    private void Rotator2()
    {
        if (Global.input.touchCount > 0)
        {
            debugOffset += Global.input.first.offset.magnitude;
        }
        else
        {
            debugOffset = 0;
        }

        angularVelocity = 1;

        twistSpeedGoal = twistAcceleration * Global.input.first.magnitude;

        if (twistSpeedGoal < 0.01f)
        {
            twistSpeedGoal = 0;
        }

        twistSpeedGoal *= angularVelocity * Mathf.Sign(Global.input.first.directionAngle);

        anchorsRoot.Rotate(0, 0, Global.use.gameTimeScale * twistSpeedGoal);
        Global.hud.SetRotation(ButtonType.SwitchProfile, Quaternion.Euler(0, 0, anchorsRoot.eulerAngles.z));
    }

    public void RefreshAnchorsAngles()
    {
        for (int i = 0; i < anchors.Length; i++)
        {
            // An entry is enabled only outside a rebuild, with profile above 1 and the anchor
            // active. Its value can pass 360; for example, a root at 300° plus an anchor at 270°
            // gives 570.
            if (!onProfileRebuild && profile > 1 && anchors[i].isActive)
            {
                anchorAngles[i].enabled = true;
                anchorAngles[i].value = anchorsRoot.eulerAngles.z + anchors[i].angle;
            }
            else
            {
                anchorAngles[i].enabled = false;
            }
        }
    }

    void AnchorsInit()
    {              
        // The larger of the current and transition counts, so a fade shows every anchor that is
        // present at either end.
        int activeAnchorsCount = Mathf.Max(profile, profileTransition);
        
        for (int i = 0; i < anchors.Length; i++)
        {
            anchors[i].isActive = anchors[i].index <= activeAnchorsCount;                        
            // Active anchors are spaced evenly; with 3 active, the angles are 0, 120 and 240, and
            // the inactive fourth lands on 360.
            anchors[i].angle = 360f * i / activeAnchorsCount;                                      
            anchors[i].rot = Quaternion.Euler(0, 0, anchors[i].angle);
            anchors[i].pos = anchors[i].rot * anchorOffsetPos;
            
            anchors[i].t.localRotation = anchors[i].rot;            
            anchors[i].t.renderer.enabled = anchors[i].isActive;            
            // A lone anchor shows no fx.
            anchors[i].fx.renderer.enabled = (activeAnchorsCount != 1) && anchors[i].isActive;
            anchors[i].fx.localPosition = anchors[i].pos + anchors[i].pos.normalized * 0.1f;
            // Two anchors share one joint, drawn from anchor 0, while three or more close the loop
            // with a joint on each active anchor.
            anchors[i].joint.renderer.enabled = (activeAnchorsCount > 2 || i < (activeAnchorsCount - 1)) && anchors[i].isActive;
        }

        for (int i = 0; i < anchors.Length; i++)
        {           
            if (anchors[i].isActive)
            {                              
                // The next anchor wraps over all four, not the active count. With 3 active, anchor
                // 2 points at inactive anchor 3, whose 360° position matches anchor 0, so the loop
                // still closes.
                jointDirection = anchors[(i + 1) % anchors.Length].pos - anchors[i].pos;                                          
                anchors[i].jointScaleY = jointDirection.magnitude;
                anchors[i].joint.localRotation = Quaternion.FromToRotation(anchors[i].pos, jointDirection);                
            }
        }
    }

    void AnchorsProcessor()
    {
        // Eases the fraction of the fade elapsed.
        fadeEaseValue = Global.tool.FadeEase(rebuildCounter / Global.use.gameFadeTimeDefault, EaseType.Out);
        
        // At profile 1 the step expands: anchors move from the centre out to their ring positions,
        // and joints and fx grow in. Otherwise the step collapses the current form toward the
        // centre.
        if (profile == 1)
        {   
            foreach (Anchor anchor in anchors)
            {
                anchor.t.localPosition = Vector3.Lerp(Vector3.zero, anchor.pos, fadeEaseValue);
                
                if (anchor.isActive)
                {                                      
                    anchor.jointScale.y = Mathf.Lerp(0, anchor.jointScaleY, fadeEaseValue);
                    Global.tool.MeshColor(anchor.fx, membraneColor * fadeEaseValue);
                    anchor.joint.localScale = anchor.jointScale;
                }
            }
        }
        else
        {          
            foreach (Anchor anchor in anchors)
            {
                anchor.t.localPosition = Vector3.Lerp(anchor.pos, Vector3.zero, fadeEaseValue);
                
                if (anchor.isActive)
                {                                    
                    anchor.jointScale.y = Mathf.Lerp(anchor.jointScaleY, 0, fadeEaseValue);
                    Global.tool.MeshColor(anchor.fx, membraneColor * (1 - fadeEaseValue));
                    anchor.joint.localScale = anchor.jointScale;
                }
            }
        }
    }

    /// <summary>
    /// The profile count is cast straight to Profile; any count that maps to none of the four
    /// listed values gives 0.
    /// </summary>
    int GetModifier(Profile _profile)
    {
        switch(_profile)
        {
            case Profile.Single: return 20;
            case Profile.Dual: return 15;
            case Profile.Triple: return 12;
            case Profile.Quad: return 10;
            default: return 0;
        }
    }
    
    public void SetProfile(int _i)
    {
        // Requests are ignored while a fade runs.
        if (!onProfileRebuild)
        {
            profileGoal = _i;
        }
    }
    
    private void ProfileProcessor()
    {                     
        foreach (Anchor anchor in anchors)
        {
            if (anchor.isActive)
            {                          
                anchor.fx.rotation = Global.tunnel.seg[PlayerPositionRingNumber].noiseRotation * anchor.t.localRotation * anchorsRoot.localRotation;
            }
        }

        if (!onProfileRebuild)
        {
            if (profileGoal == profile)
            {
                return;
            }           
            
            // Leaving profile 1 fades straight to the goal; leaving a higher count first collapses
            // to 1. For example, going from 2 to 3 fades 2 down to 1, and a second step then
            // expands 1 up to 3.
            if (profileTransition == profile)
            {
                profileTransition = profileGoal;
            }
                        
            onProfileRebuild = true;
            rebuildCounter = 0;
            AnchorsInit();
        }

        rebuildCounter += Time.deltaTime * Global.use.gameTimeScale;
        AnchorsProcessor();
        
        if (rebuildCounter >= Global.use.gameFadeTimeDefault)
        {           
            profile = profileTransition;          
            
            // A goal is still pending after the collapse step, so the counter restarts for the
            // expand step.
            if (profileTransition != profileGoal)
            {
                rebuildCounter = 0;
                profileTransition = profileGoal;
            }
            else
            {
                onProfileRebuild = false;
                profileTransition = 1;

                // Re-enables the profile buttons except the current one, unless the track end has
                // been reached.
                if (!Game.my.endTrackIsReached)
                {
                    Global.hud.SetStatusExceptKey(ButtonType.SwitchProfile, ButtonStatus.Active, profile);
                }
            }
            
            AnchorsInit();

            // Set after every step, so the collapse through 1 briefly applies the Single modifier.
            Game.my.scoreModifier = GetModifier((Profile)profile);
        }

        foreach (Anchor anchor in anchors)
        {
            // At a settled profile above 1, each active anchor keeps a trap trail. Otherwise,
            // while the transition is 1, its trail slot is released by clearing the bolt and
            // setting the index to −1.
            if (profileGoal == profile && profile != 1)
            {
                if (anchor.isActive)
                {
                    Global.tesla.InitTrail(BoltStyle.TrapTrail, anchor.t, -Vector3.forward, ref anchor.trailBoltIndex);
                }
            }
            else
            {
                if (profileTransition == 1 && anchor.trailBoltIndex >= 0)
                {
                    Global.tesla.bolts[anchor.trailBoltIndex].p = null;
                    anchor.trailBoltIndex = -1;
                }
            }
        }
    }

    void LateUpdate()
    {
        // Placement comes first, so the fx rotations and the membrane read this frame's
        // transforms.
        t.position = Global.tunnel.seg[PlayerPositionRingNumber].t.position;      
        t.rotation = Global.tunnel.seg[PlayerRotationRingNumber].noiseRotation;

        ProfileProcessor();

        Rotator();      
      
        distance += 10 * Global.use.velocity * Global.use.gameTimeScale * Time.deltaTime;       
        
        // Runs after the twist and the profile step, so the vertices follow the final anchor
        // positions for the frame.
        UpdateMembrane();

        if (Global.use.config.markFirstAnchor)
        {
            UpdatePointer();
        }
    }
}
