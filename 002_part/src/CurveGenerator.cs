/*
 * Keeps a short queue of tube bends that scroll toward the player, and feeds the nearest one into
 * the shaders of the tube, obstacle, outline and coin materials. Curve definitions come from a
 * downloaded XML document, and the component stays disabled until the download callback has parsed
 * them. Each frame, Update copies speed settings from the TubeGenerator on the same object and
 * moves every curve back by speed times frame time. It drops curves whose end has passed zero,
 * pushes shader values, and, while the game runs with fewer than two curves, spawns a new one
 * after the last. The new curve's type is picked by weight among definitions whose speed range
 * contains the predicted speed at the spawn point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Globalization;

/// <summary>
/// One bend along the tube: start and length are distances ahead of the player, and angle is in
/// radians. UpdateMaterial turns curvature into a radius of 100 / curvature.
/// </summary>
public class Curve
{
    public float curvature;
    public float angle;
    public float length;
    public float start;

    /// <summary>
    /// With these defaults the bend has zero length, so the shader gets an empty span.
    /// </summary>
    public Curve()
    {
        curvature = 10.0f;
        angle = 0f;
        length = 0f;
        start = 0f;
    }
}

/// <summary>
/// Holds ranges read from one XML Curve node. Each Random method draws uniformly between its min
/// and max, and returns that value when both are equal.
/// </summary>
public class CurveDefinition
{
    public float minSpeed, maxSpeed;
    public float minCurvature, maxCurvature;
    public float minAngle, maxAngle;
    public float minLength, maxLength;
    public float minSpaceBefore, maxSpaceBefore;
    public float weight;

    public float RandomCurvature()
    {
        return UnityEngine.Random.Range(minCurvature, maxCurvature);
    }

    public float RandomAngle()
    {
        return UnityEngine.Random.Range(minAngle, maxAngle);
    }

    public float RandomLength()
    {
        return UnityEngine.Random.Range(minLength, maxLength);
    }

    public float RandomSpaceBefore()
    {
        return UnityEngine.Random.Range(minSpaceBefore, maxSpaceBefore);
    }
}

public class CurveGenerator : MonoBehaviour
{
    /// <summary>
    /// These start values are overwritten from the TubeGenerator at the start of every Update.
    /// </summary>
    private float speed = 2f;
    private float acceleration;
    private float maxSpeed = 25f;

    private TubeGenerator tubeGenerator;
    private Material tubeMaterial;

    public Material obstacleMaterial;
    public Material obstacleOutlineMaterial;

    public Material coinMaterial;

    /// <summary>
    /// Holds CurveDefinition objects; LoadCurveDefinitions appends to it and nothing in this class
    /// clears it.
    /// </summary>
    private ArrayList curveDefinitions = new ArrayList();
    /// <summary>
    /// Kept in order of start because each spawn goes after the end of the last entry; only
    /// curves[0] reaches the shader.
    /// </summary>
    public List<Curve> curves = new List<Curve>();

    /// <summary>
    /// Spawn distance used when no curve is queued.
    /// </summary>
    public float firstSpawnPosition = 30f;

    private void Awake()
    {
        // Disabling here keeps Update from running before any definitions exist; OnDataDownloaded
        // enables the component again.
        DownloadManager.AddDownloadCallback(OnDataDownloaded);
        this.enabled = false;
    }

    public void OnDataDownloaded()
    {
        LoadCurveDefinitions();
        enabled = true;
    }

    private void Start()
    {
        tubeGenerator = gameObject.GetComponent<TubeGenerator>();
        // The shared material is used so that writes reach every renderer that uses it.
        tubeMaterial = renderer.sharedMaterial;
    }

    private void Update()
    {
        // Curves keep scrolling and shader values keep updating even when the game is not running;
        // only spawning depends on this flag.
        bool gameRunning = GameController.IsGameRunning();

        GetSpeedAndAcceleration();
        MoveCurves();
        UpdateMaterial();

        if (gameRunning && curves.Count < 2)
        {
            SpawnNextCurve();
        }
    }

    private void GetSpeedAndAcceleration()
    {
        speed = tubeGenerator.speed;
        acceleration = tubeGenerator.acceleration;
        maxSpeed = tubeGenerator.maxSpeed;
    }

    /// <summary>
    /// Example: with speed 10 and dt 0.1, a curve with start 3 and length 25 moves to start 2. It
    /// is removed once start drops below -25.
    /// </summary>
    private void MoveCurves()
    {
        float dt = Time.deltaTime;

        float speedAmount = dt * speed;

        // Move
        for (int i = 0; i < curves.Count; ++i)
        {
            Curve c = curves[i];

            // translate within loop
            c.start -= speedAmount;
        }

        // Remove parked curves
        for (int i = 0; i < curves.Count;)
        {
            Curve curve = curves[i];

            if (curve.start + curve.length < 0)
            {
                curves.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

    private void UpdateMaterial()
    {
        // With an empty queue, a default Curve gives c1s 0 and c1e 0.01, so no bend is visible.
        Curve curve = (curves.Count > 0) ? curves[0] : new Curve();

        // Clamp length to be not so high so that when it is exceeded it's invisible
        float curve1start = Mathf.Max(0, curve.start);
        // The end is kept at least 0.01 past the start so the span is never empty or inverted.
        // Example: start -5 and length 25 give c1s 0 and c1e 20.
        float curve1end = Mathf.Max(curve1start + 0.01f, curve.start + curve.length);

        // Pass all the required data to the shader
        float cef = Mathf.Clamp(tubeMaterial.GetFloat("_CurveEasingFactor"), 0.01f, 0.5f);

        // Curvature is floored at 0.01 to avoid dividing by zero, so zero or negative curvature
        // gives radius 10000. Curvature 10 gives radius 10.
        float crv = Mathf.Max(0.01f, curve.curvature);
        float crad = 100f / crv;
        Vector4 cray = new Vector4(crad, 0, 0, 1);

        Vector3 ca = new Vector3(0, 0, 1);

        float s = Mathf.Sin(curve.angle);
        float c = Mathf.Cos(curve.angle);

        Vector3 axis = ca;

        // This is an axis-angle rotation about axis (0,0,1), which reduces to a plain rotation in
        // the xy plane. The ray becomes (crad·cos, crad·sin, 0, 1) and up becomes (-sin, cos, 0,
        // 1). Example: angle π/2 gives ray (0, crad, 0) and up (-1, 0, 0).
        Matrix4x4 RotationMatrix = new Matrix4x4();

        RotationMatrix[0, 0] = c + axis.x * axis.x * (1 - c);
        RotationMatrix[0, 1] = axis.x * axis.y * (1 - c) - axis.z * s;
        RotationMatrix[0, 2] = axis.x * axis.z * (1 - c) + axis.y * s;
        RotationMatrix[0, 3] = 0;
        RotationMatrix[1, 0] = axis.y * axis.x * (1 - c) + axis.z * s;
        RotationMatrix[1, 1] = c + axis.y * axis.y * (1 - c);
        RotationMatrix[1, 2] = axis.y * axis.z * (1 - c) - axis.x * s;
        RotationMatrix[1, 3] = 0;
        RotationMatrix[2, 0] = axis.z * axis.x * (1 - c) - axis.y * s;
        RotationMatrix[2, 1] = axis.z * axis.y * (1 - c) + axis.x * s;
        RotationMatrix[2, 2] = c + axis.z * axis.z * (1 - c);
        RotationMatrix[2, 3] = 0;
        RotationMatrix[3, 0] = 0;
        RotationMatrix[3, 1] = 0;
        RotationMatrix[3, 2] = 0;
        RotationMatrix[3, 3] = 1;

        cray = RotationMatrix * cray;

        Vector4 up = new Vector4(0, 1, 0, 1);

        up = RotationMatrix * up;

        // Can't use material.SetFloat here since we want to modify shared material as only one material is used
        //for all game elements (they're consistent during single play time)
        Material[] materials = new Material[]{tubeMaterial, obstacleMaterial, obstacleOutlineMaterial, coinMaterial};
        // The same values go to all four materials, so the tube and the objects on it bend
        // identically.
        foreach (Material m in materials)
        {
            m.SetFloat("_c1s", curve1start);
            m.SetFloat("_c1e", curve1end);
            m.SetFloat("_cef", cef);

            m.SetFloat("_curve1Radius", crad);
            m.SetVector("_curve1Ray", cray);
            m.SetVector("_curve1RotationAxis", up);
        }
    }

    private void SpawnNextCurve()
    {
        // A new curve goes right after the end of the last queued curve, or at firstSpawnPosition
        // when the queue is empty.
        float last_spawn_position = curves.Count > 0 ? curves[curves.Count - 1].start + curves[curves.Count - 1].length : firstSpawnPosition;
        CurveDefinition cd = ChooseCurveToSpawnAt(last_spawn_position);

        // A null result spawns nothing this frame; Update tries again next frame while fewer than
        // two curves exist.
        if (cd != null)
        {
            SpawnCurveAt(cd, last_spawn_position);
        }
    }

    private CurveDefinition ChooseCurveToSpawnAt(float next_curve_spawn_position)
    {
        // The speed is predicted at the spawn distance rather than taken now, because the tube
        // accelerates before the player reaches that point.
        float speed_at_next_spawn_position = ObstacleSpawner.SpeedAtDistance(next_curve_spawn_position, speed, acceleration, maxSpeed);

        // This list will contain only the curve types that are acceptable to spawn
        // in a given speed range
        ArrayList acceptable_curves = new ArrayList();

        // Sum of all the weigts of acceptable curves
        float curve_selection_weight_sum = 0f;

        // Check all the published patterns and pick those that could be spawned at this speed,
        // also add up their weights so as to be able to randomly pick a pattern to spawn later
        for (int i = 0; i < curveDefinitions.Count; ++i)
        {
            CurveDefinition curve_definition = (CurveDefinition)curveDefinitions[i];

            // Both ends of the speed range are inclusive.
            if (curve_definition.minSpeed <= speed_at_next_spawn_position &&
                     speed_at_next_spawn_position <= curve_definition.maxSpeed)
            {
                acceptable_curves.Add(curve_definition);
                curve_selection_weight_sum += curve_definition.weight;
            }
        }

        if (acceptable_curves.Count == 0)
        {
            Debug.LogWarning("There are no curves to spawn for speed = " + speed_at_next_spawn_position);
            return null;
        }

        // When all matching weights are zero, the roulette below cannot choose, so the first
        // matching definition is used.
        if (Mathf.Approximately(curve_selection_weight_sum, 0f))
        {
            Debug.LogWarning("Total weight for patterns at speed = " + speed_at_next_spawn_position + " is approximately 0");
            return (CurveDefinition) acceptable_curves[0];
        }

        // We want to randomly pick a pattern from the set we found above, so we
        // choose a random value and see what pattern should be picked given this
        // value
        float curve_spawn_position_selector = UnityEngine.Random.Range(0f, curve_selection_weight_sum);

        // The next variable has the same semantics as in the loop above
        float curve_weight_sum = 0f;

        // We loop until we selected the pattern to be used (we're always
        // guaranteed to find it) and return it
        for (int i = 0; i < acceptable_curves.Count; ++i)
        {
            CurveDefinition curve_definition = (CurveDefinition)acceptable_curves[i];

            curve_weight_sum += curve_definition.weight;

            if (curve_weight_sum >= curve_spawn_position_selector)
            {
                return curve_definition;
            }
        }

        // This is reached only if float rounding leaves the running sum below the selector.
        return (CurveDefinition)acceptable_curves[acceptable_curves.Count - 1];
    }

    private void SpawnCurveAt(CurveDefinition cd, float next_curve_spawn_position)
    {
        Curve c = new Curve();

        c.length = cd.RandomLength();
        c.curvature = cd.RandomCurvature();
        // The drawn angle in degrees is offset by 90 and converted to radians. A drawn 0 gives
        // π/2, which rotates the bend ray onto +y.
        c.angle = (Mathf.Deg2Rad * (90 + cd.RandomAngle()));
        // A random gap is added after the previous curve's end.
        c.start = next_curve_spawn_position + cd.RandomSpaceBefore();

        curves.Add(c);
    }

    /// <summary>
    /// Expects a root CurveDefinitions element with Curve children. On any load error the list
    /// stays as it was, and ChooseCurveToSpawnAt then warns and returns null.
    /// </summary>
    private void LoadCurveDefinitions()
    {
        XmlDocument xml_definitions = ReadCurveDefinitionsFromXml();
        if (xml_definitions == null)
        {
            Debug.LogError("Couldn't load curve definitions from XML, aborting.");
            return;
        }

        XmlNode obstacle_definitions = xml_definitions.SelectSingleNode("CurveDefinitions");
        if (obstacle_definitions == null)
        {
            Debug.LogError("The CurveDefinitions.xml file contains no root node.");
            return;
        }

        XmlNodeList curve_nodes = obstacle_definitions.SelectNodes("Curve");
        foreach (XmlNode curve_node in curve_nodes)
        {
            curveDefinitions.Add(ParseCurve(curve_node));
        }
    }

    private XmlDocument ReadCurveDefinitionsFromXml()
    {
        return DownloadManager.GetXml("CurveDefinitions");
    }

    // Parses a curve definition from the node. Example input:
    //
    // <Curve weight="1.5" speed="0.0--15.0" curvature="-90.0-90.0" spaceBefore="5.0-15.0" angle="0.0-360.0" length="25.0-25.0"/>
    private CurveDefinition ParseCurve(XmlNode xml_curve)
    {
        CurveDefinition cd = new CurveDefinition();

        Vector2 speed_range = ObstacleSpawner.SplitFloatRange(xml_curve.Attributes.GetNamedItem("speed").Value);
        cd.minSpeed = speed_range.x;
        cd.maxSpeed = speed_range.y;

        Vector2 curvature_range = ObstacleSpawner.SplitFloatRange(xml_curve.Attributes.GetNamedItem("curvature").Value);
        cd.minCurvature = curvature_range.x;
        cd.maxCurvature = curvature_range.y;

        Vector2 angle_range = ObstacleSpawner.SplitFloatRange(xml_curve.Attributes.GetNamedItem("angle").Value);
        cd.minAngle = angle_range.x;
        cd.maxAngle = angle_range.y;

        Vector2 length_range = ObstacleSpawner.SplitFloatRange(xml_curve.Attributes.GetNamedItem("length").Value);
        cd.minLength = length_range.x;
        cd.maxLength = length_range.y;

        Vector2 space_before_range = ObstacleSpawner.SplitFloatRange(xml_curve.Attributes.GetNamedItem("spaceBefore").Value);
        cd.minSpaceBefore = space_before_range.x;
        cd.maxSpaceBefore = space_before_range.y;

        // Invariant culture makes '.' the decimal point whatever the device locale.
        cd.weight = float.Parse(xml_curve.Attributes.GetNamedItem("weight").Value, CultureInfo.InvariantCulture);

        return cd;
    }
}
