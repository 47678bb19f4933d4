using System.Collections.Generic;
using Assets.Scripts.Base;
using UnityEngine;

// Game-wide enums, constants, registries and helpers.
public static class Globals
{
    [System.Flags]
    public enum TargetType
    {
        None = 0,
        Human = 1,
        Zombie = 2,
        Building = 4,
        Wall = 8,
        Item = 16
    }

    public enum TargetExactType
    {
        None
    }

    public enum DeathType
    {
        None,
        Normal,
        HeadShot,
        Explosion,
        DontRegister
    }

    // HumanHealthZones turns a zone index into a value, so the order follows its zone arrays.
    public enum HitZones
    {
        Head,
        RightArm,
        LeftArm,
        Torso,
        LeftLeg,
        RightLeg,
        NotSpecific
    }

    [System.Flags]
    public enum AttackType
    {
        Melee = 1,
        Range = 2
    }

    public enum AffectingAction
    {
        None,
        Bullet,
        Explosion,
        Fire
    }

    public enum DamageType
    {
        Generic
    }

    [System.Flags]
    public enum POIType
    {
        Door = 1,
        Ammo = 2,
        Health = 4
    }

    public enum POIStatus
    {
        NotStarted,
        EnRoute,
        Using,
        Complete
    }

    public enum OperatorGroup
    {
        And,
        Or
    }

    public enum OperatorSize
    {
        Smaller,
        Equal,
        Larger
    }

    public enum BlockAreaType
    {
        AreaPlacementInside
    }

    public enum TimeFormat
    {
        MM_SS,
        SS
    }

    [System.Serializable]
    public class TargetGroup
    {
        public TargetType targetType;
    }

    public const float GridSpacing = 1.5f;
    public const float invGridSpacing = 1f / GridSpacing;
    public const float EPSILON = 0.001f;

    // The terrain object is moved to this layer when it registers (8 is Unity's first user layer).
    public const int TerrainLayer = 8;
    public static readonly LayerMask TerrainMask = 1 << TerrainLayer;
    // Everything a click may select: all layers but the terrain and Unity's Ignore Raycast layer.
    public static readonly LayerMask SelectAbleMask = ~(1 << TerrainLayer | 1 << 2);

    public static GameObject JETerrain;
    static Terrain terrain;

    public static JERecyclePoolManager RecyclePool;
    public static JEMaterialManager.MaterialDictionary MaterialDictionary = new JEMaterialManager.MaterialDictionary();

    static bool FindUp<T>(GameObject obj, out T component) where T : Component
    {
        for (Transform t = obj != null ? obj.transform : null; t != null; t = t.parent)
        {
            component = t.GetComponent<T>();
            if ((Object)component != null)
                return true;
        }
        component = null;
        return false;
    }

    public static bool GetActionOnObject(GameObject obj, out ActionBase action)
    {
        return FindUp(obj, out action);
    }

    public static bool GetHealthOnObject(GameObject obj, out HealthBase health)
    {
        return FindUp(obj, out health);
    }

    public static bool GetAttackOnObject(GameObject obj, out AttackBase attack)
    {
        return FindUp(obj, out attack);
    }

    public static GameObject GetTopParent(GameObject obj)
    {
        return obj.transform.root.gameObject;
    }

    public static JEMaterial GetMaterial(GameObject obj)
    {
        JEMaterial material;
        FindUp(obj, out material);
        return material;
    }

    public static JEMaterialManager.MaterialType GetMaterialType(GameObject obj)
    {
        JEMaterial material = GetMaterial(obj);
        return material != null ? material.material : JEMaterialManager.MaterialType.None;
    }

    public static bool AffectedMaterial(JEMaterialManager.MaterialType[] affected, JEMaterialManager.MaterialType material)
    {
        return affected != null && System.Array.IndexOf(affected, material) >= 0;
    }

    // A hit on a mesh collider gives the normal of the mesh surface that was hit; any other
    // collider gives false and the caller uses the raycast normal.
    public static bool GetMeshColliderNormal(RaycastHit hit, out Vector3 normal)
    {
        bool isMesh = hit.collider is MeshCollider;
        normal = isMesh ? hit.normal.normalized : Vector3.zero;
        return isMesh;
    }

    public static int SetupBits<T>(T[] flags) where T : System.Enum
    {
        int bits = 0;
        if (flags != null)
            foreach (T flag in flags)
                bits |= System.Convert.ToInt32(flag);
        return bits;
    }

    public static float RotationDifference(Quaternion a, Quaternion b)
    {
        return Quaternion.Angle(a, b);
    }

    // Signed yaw from a to b in degrees, positive when b looks further right (about the up axis).
    public static float RotationDifferenceSignedX(Quaternion a, Quaternion b)
    {
        Vector3 fa = a * Vector3.forward, fb = b * Vector3.forward;
        return Mathf.DeltaAngle(Mathf.Atan2(fa.x, fa.z) * Mathf.Rad2Deg, Mathf.Atan2(fb.x, fb.z) * Mathf.Rad2Deg);
    }

    // Signed pitch from a to b in degrees, positive when b looks further up.
    public static float RotationDifferenceSignedY(Quaternion a, Quaternion b)
    {
        Vector3 fa = a * Vector3.forward, fb = b * Vector3.forward;
        return (Mathf.Asin(Mathf.Clamp(fb.y, -1f, 1f)) - Mathf.Asin(Mathf.Clamp(fa.y, -1f, 1f))) * Mathf.Rad2Deg;
    }

    // t from 0 to 1 runs evenly over the ramp: 0 gives the first colour, 1 the last.
    public static Color InterpolateColors(float t, Color[] colors)
    {
        if (colors == null || colors.Length == 0)
            return Color.white;
        if (colors.Length == 1)
            return colors[0];
        float pos = Mathf.Clamp01(t) * (colors.Length - 1);
        int i = Mathf.Min((int)pos, colors.Length - 2);
        return Color.Lerp(colors[i], colors[i + 1], pos - i);
    }

    public static void RegisterTerrain(GameObject obj)
    {
        JETerrain = obj;
        obj.layer = TerrainLayer;
        terrain = obj.GetComponent<Terrain>();
    }

    // Ground height under a point: the registered Terrain's height, else a ray down onto the
    // terrain layer, else the terrain object's own height; with no terrain the ground is at 0.
    public static float SampleHeight(Vector3 position)
    {
        if (JETerrain == null)
            return 0f;
        if (terrain != null)
            return terrain.SampleHeight(position) + terrain.transform.position.y;
        RaycastHit hit;
        if (Physics.Raycast(new Vector3(position.x, 10000f, position.z), Vector3.down, out hit, 20000f, TerrainMask))
            return hit.point.y;
        return JETerrain.transform.position.y;
    }

    public static void UpdateHeight(ref Vector3 position, float height)
    {
        position.y = SampleHeight(position) + height;
    }

    public static void CleanEmpty<T>(List<T> list) where T : Object
    {
        list.RemoveAll(item => (Object)item == null);
    }

    // Truncates to whole seconds; minutes show when there are any, or always with MM_SS.
    public static string TimeToFormat(float seconds, TimeFormat format)
    {
        int total = Mathf.Max(0, (int)seconds);
        int minutes = total / 60;
        string text = minutes > 0 || format == TimeFormat.MM_SS ? minutes.ToString().ExtendWithZerosFirst(2) + ":" : string.Empty;
        return text + (total % 60).ToString().ExtendWithZerosFirst(2);
    }

    // "MM:SS", with hours in front once there are any: "H:MM:SS".
    public static string TimeLeftToString(int seconds)
    {
        seconds = Mathf.Max(0, seconds);
        string text = (seconds / 60 % 60).ToString().ExtendWithZerosFirst(2) + ":" + (seconds % 60).ToString().ExtendWithZerosFirst(2);
        return seconds >= 3600 ? seconds / 3600 + ":" + text : text;
    }
}
