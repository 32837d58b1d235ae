/*
 * Asset describing a trajectory: its visual, travel time and easing curve, arc height, hit radius
 * and angle, optional bounces with range scaling and random angle deviation, plus 3D audio
 * settings and spawn, bounce and destroy sounds. Every serialized field is exposed through a
 * read-only getter. OnIsBouncyChanged puts the bounce settings back to neutral values when
 * bouncing is switched off.
 */
using UnityEngine;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.Audio;

namespace ELLEDEX.EntityAbilities.Trajectory
{
    [CreateAssetMenu(fileName = "TrajectoryData_", menuName = "Entities/Abilities/Trajectory/TrajectoryData")]
    public class TrajectoryData : ScriptableObject
    {
        [SerializeField] private ProjectileVisual p_visual;
        public ProjectileVisual Visual { get { return p_visual; } }
        [SerializeField] private float m_fTravelTime = 1;
        public float fTravelTime { get { return m_fTravelTime; } }
        /// <summary>
        /// Defaults to a straight line from (0,0) to (1,1), so progress equals normalized time
        /// until the curve is edited.
        /// </summary>
        [SerializeField] private AnimationCurve m_travelCurve = AnimationCurve.Linear(0, 0, 1, 1);
        public AnimationCurve TravelCurve { get { return m_travelCurve; } }
        [SerializeField] private float m_fTrajectoryHeight;
        public float fTrajectoryHeight { get { return m_fTrajectoryHeight; } }
        [SerializeField] private float m_fTrajectoryHitRadius = 0.25f;
        public float fTrajectoryHitRadius { get { return m_fTrajectoryHitRadius; } }
        [SerializeField] private float m_fTrajectoryAngle = 45;
        public float fTrajectoryAngle { get { return m_fTrajectoryAngle; } }

        [SerializeField] private bool m_bIsBouncy;
        public bool bIsBouncy { get { return m_bIsBouncy; } }
        [SerializeField] private int m_iBounceAmount;
        public int iBounceAmount { get { return m_iBounceAmount; } }
        [SerializeField][Tooltip("Indicates how far the trajectory should travel for the next bounce based on the distance it just traveled. 1 = 100% Example: When the trajectory traveled 5 meters from A to B, and fRangeFactor is 0.5f, the trajectory will travel 2.5 Meters (5*.5f) from B to C.")] private float m_fRangeFactor = 1;
        public float fRangeFactor { get { return m_fRangeFactor; } }
        [SerializeField][Tooltip("If true, the fRangeFactor will also affect the trajectory height.")] private bool m_bRangeFactorAffectsHeight;
        public bool bRangeFactorAffectsHeight { get { return m_bRangeFactorAffectsHeight; } }

        [SerializeField][Tooltip("The minimum angle deviation. Optional: Can be left as 0, then only the max deviation is used.")][Min(0f)] private float m_fMinRandomAngleDeviation;
        public float fMinRandomAngleDeviation { get { return m_fMinRandomAngleDeviation; } }
        [SerializeField][Tooltip("Adds a random angle deviation to bounces. Value is a range from negative fRandomAngleDeviation to positive fRandomAngleDeviation")][Min(0f)] private float m_fRandomAngleDeviation;
        /// <summary>
        /// Exposes m_fRandomAngleDeviation under the max name as the counterpart of
        /// fMinRandomAngleDeviation; Min keeps both serialized values at zero or above.
        /// </summary>
        public float fMaxRandomAngleDeviation { get { return m_fRandomAngleDeviation; } }
        [SerializeField] private bool m_bLogCalculatedAngleDeviations;
        public bool bLogCalculatedAngleDeviations { get { return m_bLogCalculatedAngleDeviations; } }
        
        [SerializeField] private Audio3DSettings m_audio3dSettings;
        public Audio3DSettings Audio3dSettings { get { return m_audio3dSettings; } }
        
        [SerializeField] private AudioClipData m_sfxOnSpawn;
        public AudioClipData SfxOnSpawn { get { return m_sfxOnSpawn; } }
        [SerializeField] private AudioClipData m_sfxOnBounce;
        public AudioClipData SfxOnBounce { get { return m_sfxOnBounce; } }
        [SerializeField] private AudioClipData m_sfxOnDestroy;
        public AudioClipData SfxOnDestroy { get { return m_sfxOnDestroy; } }

        private bool bHasVisual { get { return p_visual != null; } }
        /// <summary>
        /// Requires a strictly positive time: the default 1 passes, and 0 does not.
        /// </summary>
        private bool bHasTravelTime { get { return m_fTravelTime > 0; } }

        /// <summary>
        /// When bouncing is off, sets the bounce count to 0, the range factor to 1 and the height
        /// flag to false, and replaces the bounce sound with a new AudioClipData. Turning bouncing
        /// on changes nothing, and the angle deviation fields are left as they are.
        /// </summary>
        private void OnIsBouncyChanged()
        {
            if (!m_bIsBouncy)
            {
                m_iBounceAmount = 0;
                m_fRangeFactor = 1;
                m_bRangeFactorAffectsHeight = false;
                m_sfxOnBounce = new AudioClipData();
            }
        }
    }
}
