/*
 * Handles trigger contacts for the player object, but only while GameController reports the game
 * running. A coin contact destroys the coin, counts it in UserProfile and raises OnCoinPicked,
 * which CollisionSoundManager listens to in order to play the coin sound. An obstacle contact
 * first runs a finer 2D test: the obstacle mesh's triangles are rotated by its Z angle and scaled,
 * then this object's XY position is tested against each triangle. Only a hit in that test plays
 * the death sound and calls GameController.OnHitObstacle.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class CollisionDetector : MonoBehaviour
{
    #region EVENTS
    public delegate void CoinPickupHandler();
    public static event CoinPickupHandler OnCoinPicked;

    #endregion

    private CollisionSoundManager collisionSoundManager;

    void Start()
    {
        // Expects a child named "SoundParent" that carries a CollisionSoundManager.
        collisionSoundManager = transform.Find("SoundParent").GetComponent<CollisionSoundManager>();
    }

    void OnTriggerEnter(Collider other) 
    {
        if (GameController.IsGameRunning())     
        {
            // A collider that has an Obstacle component is never treated as a coin, and colliders
            // with neither component are ignored.
            if (other.GetComponent<Obstacle>() != null)
                ProcessObstacleCollision(other);
            else if(other.GetComponent<CoinHider>() != null)
                ProcessCoinCollision(other);
        }
    }

    private void ProcessObstacleCollision(Collider other)
    {
        if (CollisionCheck(other.transform))
        {
            // The sounds are skipped when the sound object is inactive, but the hit is still
            // reported to GameController.
            if (collisionSoundManager.gameObject.activeInHierarchy)
            {
                collisionSoundManager.StopAllFlybySounds();
                collisionSoundManager.PlayDeathSound();
            }
            GameController.instance.OnHitObstacle();
        }
    }

    private void ProcessCoinCollision(Collider other)
    {
        Destroy(other.gameObject);
        UserProfile.CoinCollected();
        //collect coin
        if (OnCoinPicked != null)
        {
            OnCoinPicked();
        }
    }

    /// <summary>
    /// Returns false when there is no MeshFilter, or when the X and Y scales differ, because one
    /// scale factor is applied to both axes.
    /// </summary>
    private bool CollisionCheck(Transform obstacle)
    {
        if (obstacle.GetComponent<MeshFilter>() == null)
        {
            Debug.LogError("There's no mesh attached to received transform!");
            return false;
        }

        Mesh mesh = obstacle.GetComponent<MeshFilter>().mesh;
        int[] trianglesArray = mesh.triangles;
        Vector3[] verticesArray = mesh.vertices;

        if (obstacle.localScale.x != obstacle.localScale.y)
        {
            Debug.LogError("CollisionDetector.CollisionCheck(); obstacle has non-uniform scale!");
            return false;
        }
        Vector2[] rotatedTriangles = RotateAndScaleTriangles(trianglesArray, verticesArray, obstacle.eulerAngles.z, obstacle.localScale.x);
        // Each group of three consecutive entries is one triangle in mesh index order.
        for (int i = 0; i < rotatedTriangles.Length; i = i + 3)
        {
            if (CheckTriangle(rotatedTriangles[i], rotatedTriangles[i + 1], rotatedTriangles[i + 2], new Vector2(transform.position.x, transform.position.y)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies a 2D rotation about Z and then a uniform scale to each indexed vertex. For example,
    /// vertex (1,0) at 90° with scale 2 becomes (0,2).
    /// </summary>
    private Vector2[] RotateAndScaleTriangles(int[] meshT, Vector3[] meshV, float rotation, float scale)
    {
        rotation = rotation * Mathf.Deg2Rad;
        float sin = Mathf.Sin(rotation);
        float cos = Mathf.Cos(rotation);
        Vector2[] triangles = new Vector2[meshT.Length];

        for (int i = 0; i < meshT.Length; i++)
        {
            Vector2 rotatedTriangle = new Vector2(meshV[meshT[i]].x, meshV[meshT[i]].y);
            rotatedTriangle = new Vector2(rotatedTriangle.x * cos - rotatedTriangle.y * sin, rotatedTriangle.x * sin + rotatedTriangle.y * cos);
            rotatedTriangle = rotatedTriangle * scale;
            triangles[i] = rotatedTriangle;
        }
        return triangles;
    }

    /// <summary>
    /// Barycentric point-in-triangle test, where u weights p3−p1 and v weights p2−p1. Example:
    /// p1=(0,0), p2=(1,0), p3=(0,1), p=(0.25,0.25) gives dot00=1, dot01=0, dot02=0.25, dot11=1,
    /// dot12=0.25, so u=v=0.25 and u+v=0.5&lt;1, a hit. Points on the edge p2–p3 (u+v=1) count as
    /// outside.
    /// </summary>
    private bool CheckTriangle(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p)
    {
        Vector2 v0 = p3 - p1;
        Vector2 v1 = p2 - p1;
        Vector2 v2 = p - p1;
        float dot00 = Vector2.Dot(v0, v0);
        float dot01 = Vector2.Dot(v0, v1);
        float dot02 = Vector2.Dot(v0, v2);
        float dot11 = Vector2.Dot(v1, v1);
        float dot12 = Vector2.Dot(v1, v2);

        float invDenom = 1 / (dot00 * dot11 - dot01 * dot01);
        float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
        float v = (dot00 * dot12 - dot01 * dot02) * invDenom;

        return (u >= 0) && (v >= 0) && (u + v < 1);
    }
}
