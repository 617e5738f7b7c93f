/*
 * Places obstacles ahead of the player from pattern definitions read from downloaded XML, and
 * scrolls them toward the camera along negative z. The component stays inactive until the download
 * callback has loaded the patterns. After that, each Update copies the tube's speed values, moves
 * the obstacles and the next spawn point by the same distance, destroys obstacles past the removal
 * threshold and places at most one obstacle. Patterns are chosen by weighted random pick among
 * those whose speed window holds the speed projected at the spawn point. Static helpers compute
 * speed, time and distance under constant acceleration capped at a maximum speed.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Globalization;
 
public class ObstacleSpawner : MonoBehaviour {
	private float speed;
	private float acceleration;
	private float maxSpeed;
	/// <summary>
	/// Distance along z, in the same frame as obstacle positions, where the next obstacle goes; it
	/// shrinks as the world scrolls and grows by each random gap.
	/// </summary>
	private float nextSpawnPosition;
    /// <summary>
    /// Pattern whose obstacles are being placed, with currentIndexInPattern as the next one to
    /// place; null means a new pattern must be chosen.
    /// </summary>
    private PatternDefinition currentPattern;
    private int currentIndexInPattern;
    private TubeGenerator tube;

	private ArrayList patterns = new ArrayList();
	/// <summary>
	/// Kept in spawn order, so index 0 is the earliest placed obstacle still alive.
	/// </summary>
	private ArrayList activeObstacles = new ArrayList();
	
	public float firstSpawnDelay = 4.0f;
	/// <summary>
	/// When true, the next chosen pattern skips its random space before; it is cleared after one
	/// pattern and set again when a game starts.
	/// </summary>
	public bool ignoreNextSpaceBefore = true;
	/// <summary>
	/// A new obstacle is placed once the next spawn position comes closer than this distance.
	/// </summary>
	public float spawnOffset = 30.0f; 
	public float cameraCollisionBoxOffset = 1f; //the height of the collision box of the camera; 
	public float obstacleRemovalThreshold = -1f;
	
	private void Awake()
	{
        // Stays inactive, so Start and Update don't run, until the download callback has loaded
        // the patterns and activates the object.
        DownloadManager.AddDownloadCallback(OnDataDownloaded);
        this.gameObject.SetActive(false);
    }

    public void OnDataDownloaded()
    {
        LoadPatternDefinitions();
        this.gameObject.SetActive(true);
    }

    private void Start()
    {
        tube = GameObject.Find("Tube").GetComponent<TubeGenerator>();
        if (tube == null)
            Debug.LogError("ObstacleSpawner: Couldn't find the Tube object in the scene");
        GameController.OnGameStarted += OnGameStarted;
        GameController.OnSaveMeCompleted += OnSaveMeCompleted;
        GameController.OnGameOver += OnGameEnded;
        GameController.OnGameExited += OnGameEnded;
    }

    private void Update() 
	{
        // Order matters: speeds are copied first so scrolling uses this frame's tube speed,
        // removal then sees the moved positions, and spawning compares the shifted spawn point.
        UpdateTubeParameters();
        UpdateExistingObstacles();
        RemovePastObstacles();
        if (ShouldSpawnNextObject())
            SpawnNextObject();
    }

    private void UpdateTubeParameters()
    {
        if (tube != null)
        {
            speed = tube.speed;
            acceleration = tube.acceleration;
            maxSpeed = tube.maxSpeed;
        }
    }

    private void UpdateExistingObstacles()
    {
        // The spawn point shifts by the same amount as the obstacles, so the gap between placed
        // and future obstacles holds; at speed 20 and a 0.05 s frame both move 1 unit.
        float offset = speed * Time.deltaTime;
        foreach (Obstacle o in activeObstacles)
            o.transform.position -= new Vector3(0, 0, offset);
        nextSpawnPosition -= offset;
    }

    private void RemovePastObstacles()
    {
        // The index only advances when nothing is removed, because RemoveAt shifts the next item
        // into slot i.
        for (int i = 0; i < activeObstacles.Count; )
        {
            Obstacle o = (Obstacle)activeObstacles[i];
            if (o.transform.position.z < obstacleRemovalThreshold)
            {
                activeObstacles.RemoveAt(i);
                Destroy(o.gameObject);
            }
            else
                i += 1;
        }
    }

    private bool ShouldSpawnNextObject()
    {
        return GameController.IsGameRunning() && nextSpawnPosition < spawnOffset;
    }

    private void SpawnNextObject()
    {
        // A pattern in progress takes priority; choosing a pattern only sets it up, and its first
        // obstacle is placed on a later call.
        if (currentPattern != null)
            SpawnNextObstacleFromCurrentPattern();
        else
        {
            PatternDefinition pd = ChoosePatternToSpawn();
            if (pd != null)
                SpawnPattern(pd);
        } 
    }

    private PatternDefinition ChoosePatternToSpawn()
    {
        // Uses the speed the tube will have after covering the distance to the spawn point, so the
        // pattern fits the speed at which the player meets it.
        float speedAtSpawnPosition = SpeedAtDistance(nextSpawnPosition, speed, acceleration, maxSpeed);
        ArrayList bestPatterns = new ArrayList();
        float totalWeight = 0;
        for (int i = 0; i < patterns.Count; i += 1)
        {
            PatternDefinition pd = (PatternDefinition)patterns[i];
            if (pd.minSpeed <= speedAtSpawnPosition && speedAtSpawnPosition <= pd.maxSpeed)
            {
                bestPatterns.Add(pd);
                totalWeight += pd.weight;
            }
        }
        if (bestPatterns.Count == 0)
        {
            Debug.LogWarning("There are no patterns to spawn for speed = " + speedAtSpawnPosition);
            return null;
        }
        // With all weights near zero the roulette below can't discriminate, so the first candidate
        // is taken.
        if (Mathf.Approximately(totalWeight, 0))
        {
            Debug.LogWarning("Total weight for patterns at speed = " + speedAtSpawnPosition + " is approximately 0");
            return (PatternDefinition)bestPatterns[0];
        }
        // Random.Range picks a value in [0, totalWeight]; with candidate weights 1 and 3 and a
        // draw of 2.5, the running sum is 1 after the first and 4 after the second, so the second
        // is returned.
        float chosenWeight = Random.Range(0f, totalWeight);
        float sum = 0;
        for (int i = 0; i < bestPatterns.Count; i += 1)
        {
            PatternDefinition pd = (PatternDefinition)bestPatterns[i];
            sum += pd.weight;
            if (sum >= chosenWeight)
                return pd;
        }
        return (PatternDefinition)bestPatterns[bestPatterns.Count - 1];
    }

    private void SpawnPattern(PatternDefinition pd)
    {
        // Right after a game start the first pattern begins exactly at the computed first spawn
        // point.
        if (!ignoreNextSpaceBefore)
            nextSpawnPosition += pd.RandomSpaceBefore();
        ignoreNextSpaceBefore = false;
        currentPattern = pd;
        currentIndexInPattern = 0;
    }

    private void SpawnNextObstacleFromCurrentPattern()
    {
        if (currentPattern != null && currentPattern.obstacles.Count > currentIndexInPattern)
        {
            // Nothing is placed while more than five obstacles are active; pattern and index stay
            // as they are, so placement resumes on a later frame.
            if(activeObstacles.Count > 5)
            {
                return;
            }
            ObstacleDefinition od = (ObstacleDefinition)currentPattern.obstacles[currentIndexInPattern];
            // When the prefab fails to load, the gap and index still advance, so the pattern keeps
            // its spacing.
            Obstacle obstacle = SpawnObstacleAt(od, nextSpawnPosition);
            if (obstacle != null)
                activeObstacles.Add(obstacle);
            nextSpawnPosition += od.RandomSpaceAter();
            currentIndexInPattern += 1;
            if (currentIndexInPattern >= currentPattern.obstacles.Count)
                currentPattern = null;
        }
    }

    private Obstacle SpawnObstacleAt(ObstacleDefinition od, float z)
    {
        string resource = od.meshName;
        Object prefab = Resources.Load(resource, typeof(GameObject));
        GameObject obstacle = prefab ? (GameObject)Instantiate(prefab) : null;
        if(obstacle)
        {
            // Distance the camera's collision box, not its origin, must cover before meeting the
            // obstacle; the time TimeToReachDistance gives for it is passed to Configure with the
            // definition and tube.
            float effectiveDistance = z - cameraCollisionBoxOffset;
            float speedAtCollisionTime = TimeToReachDistance(effectiveDistance, speed, acceleration, maxSpeed);
            obstacle.transform.position = new Vector3(0, 0, z);
            obstacle.GetComponent<Obstacle>().Configure(od, speedAtCollisionTime, tube);
            return obstacle.GetComponent<Obstacle>();
        }
        else
        {
            Debug.LogError("Couldn't load prefab for obstacle with name: " + resource); 
            return null;
        }
    }

    public void OnGameStarted(int speed_threshold)
    {
        // Acceleration and max speed are the values last copied from the tube. Example: start
        // speed 10, acceleration 5, max 20 and a 4 s delay give 2*(10+5)=30 units while
        // accelerating plus 2*20=40 at max, so the first spawn point is 70 ahead.
        float start_speed = UserProfile.SpeedValueForIndex(speed_threshold);
        nextSpawnPosition = DistanceTravelledInTime(firstSpawnDelay, start_speed, acceleration, maxSpeed);
        ignoreNextSpaceBefore = true;
    }

    public void OnSaveMeCompleted()
    {
        // Walks from the front of the list, removing obstacles the player would reach in under
        // firstSpawnDelay seconds at the tube's unpaused speed, and stops at the first one further
        // away.
        Obstacle o = activeObstacles.Count > 0 ? (Obstacle)activeObstacles[0] : null;
        while(o != null)
        {
            float obstacle_relative_pos = o.transform.localPosition.z;
            if(TimeToReachDistance(obstacle_relative_pos,tube.UnpausedSpeed, acceleration, maxSpeed) < firstSpawnDelay)
            {
                activeObstacles.RemoveAt(0);
                Destroy(o.gameObject);
            }
            else
                break;
            o = activeObstacles.Count > 0 ? (Obstacle)activeObstacles[0] : null;
        }            
    }

    public void OnGameEnded()
    {
        while (activeObstacles.Count > 0)
        {
            Obstacle o = (Obstacle)activeObstacles[0];
            activeObstacles.RemoveAt(0);
            Destroy(o.gameObject); 
        }
        // Clearing the pattern makes the next game choose a fresh one.
        currentPattern = null;
        currentIndexInPattern = 0;
    }

    private void LoadPatternDefinitions()
    {
        XmlDocument doc = ReadPatternDefinitionsFromXml();
        if (doc == null)
        {
            Debug.LogError("Couldn't load pattern definitions from XML, aborting.");
            return;
        }
        XmlNode pattern_definitions = doc.SelectSingleNode("PatternDefinitions");
        if (pattern_definitions == null)
        {
            Debug.LogError("The PatternDefinitions.xml file contains no root node.");
            return;
        }

        // The optional version attribute on the root is only shown in the GUI.
        XmlNode versionNode = pattern_definitions.Attributes.GetNamedItem("version");

        if(versionNode != null)
        {
            GUIController.ShowXmlVersion(versionNode.Value);
        }

        foreach (XmlNode xml_pattern in pattern_definitions.SelectNodes("Pattern"))
            patterns.Add(ParsePattern(xml_pattern));
    }

    private XmlDocument ReadPatternDefinitionsFromXml()
    {
        return DownloadManager.GetXml("PatternDefinitions");
    }

    private PatternDefinition ParsePattern(XmlNode xml_pattern)
    {
        PatternDefinition pd = new PatternDefinition();
        // The speed, spaceBefore and weight attributes are read through .Value, so a missing one
        // makes GetNamedItem return null and throws.
        Vector2 speed_range = SplitFloatRange(xml_pattern.Attributes.GetNamedItem("speed").Value);
        pd.minSpeed = speed_range.x;
        pd.maxSpeed = speed_range.y;
        Vector2 space_range = SplitFloatRange(xml_pattern.Attributes.GetNamedItem("spaceBefore").Value);
        pd.minSpaceBefore = space_range.x;
        pd.maxSpaceBefore = space_range.y;
        pd.weight = float.Parse(xml_pattern.Attributes.GetNamedItem("weight").Value, CultureInfo.InvariantCulture);
        // Every child node becomes an obstacle, in document order, which is also spawn order.
        foreach (XmlNode xml_obstacle in xml_pattern.ChildNodes)
            pd.obstacles.Add(ParseObstacle(xml_obstacle));
        return pd;
    }

    private ObstacleDefinition ParseObstacle(XmlNode xml_obstacle)
    {
        ObstacleDefinition od = new ObstacleDefinition();
        Vector2 space_range = SplitFloatRange(xml_obstacle.Attributes.GetNamedItem("spaceAfter").Value);
        od.minSpaceAfter = space_range.x;
        od.maxSpaceAfter = space_range.y;
        Vector2 rotation_range = SplitFloatRange(xml_obstacle.Attributes.GetNamedItem("rotation").Value);
        od.minRotation = rotation_range.x;
        od.maxRotation = rotation_range.y;
        Vector2 rotation_speed_range = SplitFloatRange(xml_obstacle.Attributes.GetNamedItem("rotationSpeed").Value);
        od.minRotationSpeed = rotation_speed_range.x;
        od.maxRotationSpeed = rotation_speed_range.y;
        od.meshName = xml_obstacle.Attributes.GetNamedItem("mesh").Value;
        foreach (XmlNode xml_pickup in xml_obstacle.ChildNodes)
            od.pickups.Add(ParsePickup(xml_pickup));
        return od;
    }

    private PickupDefinition ParsePickup(XmlNode xml_pickup)
    {
        PickupDefinition pd = new PickupDefinition();
        pd.slotIndex = int.Parse(xml_pickup.Attributes.GetNamedItem("slot").Value);
        string pickup_type = xml_pickup.Attributes.GetNamedItem("type").Value;
        if (pickup_type.ToLower().Equals("coin"))
            pd.pickupType = PickupType.Coin;
        else
            pd.pickupType = PickupType.Coin;
        return pd;
    }

    public static Vector2 SplitFloatRange(string range_string)
    {
        if (range_string.Contains(":"))
        {
            // Only the first two parts are used, so "1:2:3" gives (1, 2); invariant culture makes
            // "2.5" parse the same on every device locale.
            string[] splitted_values = range_string.Split(new char[] {':'});
            if (splitted_values.Length < 2)
            {
                Debug.LogError("Error while splitting a float range: \"" + range_string + "\"");
                return Vector2.zero;
            }
            float first = float.Parse(splitted_values[0], CultureInfo.InvariantCulture);
            float second = float.Parse(splitted_values[1], CultureInfo.InvariantCulture);
            return new Vector2(first, second);
        }
        else
        {
            float value = float.Parse(range_string, CultureInfo.InvariantCulture);
            // A single value becomes a zero-width range, e.g. "3" gives (3, 3).
            return new Vector2(value, value);
        }
    }

    public static float SpeedAtDistance(float distance, float current_speed, float acceleration, float max_speed)
    {
        //throw an exception in case we got a max speed thats lower than the start speed. As we have a constant acceleration factor, we assume the acceleration constant to be positive.
        if( max_speed < current_speed )
        {
            throw new System.ArgumentOutOfRangeException();
        }
        
        // Already at max speed, so speed can't change over any distance.
        if (Mathf.Approximately(current_speed, max_speed))
            return max_speed;
        // Example: speed 10, max 20 and acceleration 5 give 2 s and 10*2+5*4/2=30 units to reach
        // max; a distance of 40 returns 20, while 15 returns sqrt(100+150)≈15.8.
        float timeToReachMaxSpeed = (max_speed - current_speed) / acceleration;
        float distanceToReachMaxSpeed = current_speed * timeToReachMaxSpeed + acceleration * timeToReachMaxSpeed * timeToReachMaxSpeed / 2f;
        if (distanceToReachMaxSpeed <= distance)
            return max_speed;
        return Mathf.Sqrt(current_speed * current_speed + 2 * acceleration * distance);
    }

    public static float TimeToReachDistance(float distance, float current_speed, float acceleration, float max_speed)
    {
        // With no acceleration, or already at max speed, travel happens at the constant current
        // speed.
        if (Mathf.Approximately(acceleration, 0f) || Mathf.Approximately(current_speed, max_speed))
            return distance / current_speed;
        float timeToMaxSpeed = (max_speed - current_speed) / acceleration;
        // Positive root of d = v t + a t²/2; with v 10, a 5 and d 15 it is (−10+15.81)/5≈1.16 s,
        // under the 2 s to max speed, so it is returned.
        float timeToReachDistance = (-current_speed + Mathf.Sqrt(current_speed * current_speed + 2 * acceleration * distance)) / acceleration;
        if (timeToReachDistance < timeToMaxSpeed)
            return timeToReachDistance;
        // Otherwise the part past max speed runs at constant speed: for d 50, 30 units take 2 s
        // and the other 20 take 1 s at 20, giving 3 s.
        float distanceTillMaxSpeed = current_speed * timeToMaxSpeed + acceleration * timeToMaxSpeed * timeToMaxSpeed * 0.5f;
        float extraDistance = distance - distanceTillMaxSpeed;
        float timeWithMaxSpeed = extraDistance / max_speed;
        return timeToMaxSpeed + timeWithMaxSpeed;
    }

    public static float DistanceTravelledInTime(float time, float current_speed, float acceleration, float max_speed)
    {
        // Below the time to max speed only v t + a t²/2 applies; e.g. 1 s from speed 10 with
        // acceleration 5 covers 12.5 units.
        float timeToMaxSpeed = (max_speed - current_speed) / acceleration;
        if (time < timeToMaxSpeed)
            return time * (current_speed + acceleration * time * 0.5f);
        float totalAcceleratedDistance = timeToMaxSpeed * (current_speed + acceleration * timeToMaxSpeed * 0.5f);
        float totalConstantSpeedDistance = (time - timeToMaxSpeed) * max_speed;
        return totalAcceleratedDistance + totalConstantSpeedDistance;
    }
}

/// <summary>
/// One XML pattern: the speed window in which it may be chosen, the random gap before it, its
/// selection weight and its ordered ObstacleDefinition list.
/// </summary>
public class PatternDefinition
{
    public float minSpeed;
    public float maxSpeed;
    public float minSpaceBefore;
    public float maxSpaceBefore;
    public float weight;
    public ArrayList obstacles = new ArrayList();

    public float RandomSpeed()
    {
        return Random.Range(minSpeed, maxSpeed);
    }

    public float RandomSpaceBefore()
    {
        return Random.Range(minSpaceBefore, maxSpaceBefore);
    }
}

/// <summary>
/// One XML obstacle: the random gap after it, rotation and rotation speed ranges, its Resources
/// prefab name and its PickupDefinition list.
/// </summary>
public class ObstacleDefinition
{
    public float minSpaceAfter;
    public float maxSpaceAfter;
    public float minRotation;
    public float maxRotation;
    public float minRotationSpeed;
    public float maxRotationSpeed;
    public string meshName;
    public ArrayList pickups = new ArrayList();

    public float RandomSpaceAter()
    {
        return Random.Range(minSpaceAfter, maxSpaceAfter);
    }

    public float RandomRotation()
    {
        return Random.Range(minRotation, maxRotation);
    }

    public float RandomRotationSpeed()
    {
        return Random.Range(minRotationSpeed, maxRotationSpeed);
    }
}

public class PickupDefinition
{
    public int slotIndex;
    public PickupType pickupType;
}
