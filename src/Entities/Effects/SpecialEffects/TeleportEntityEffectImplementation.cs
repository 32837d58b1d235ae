using UnityEngine;
using ELLEDEX.Entities.SubComponents;
using Pathfinding;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    /// <summary>
    /// An implementation of the teleport special effect.
    /// </summary>
    public class TeleportEntityEffectImplementation : EntitySpecialEffectImplementation
    {
        private EntityEffectImplementationData m_effectImplementation;
        private TeleportEntityEffectData m_effectData;

        public TeleportEntityEffectImplementation(TeleportEntityEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
        {
            m_effectData = _effectData;
            m_effectImplementation = _effectImplementationData;
        }

        /// <summary>
        /// Teleports the Entity to the specified location.
        /// </summary>
        /// <param name="_fTickRate"> The interval this function should be called at. 
        /// The Built In Tick Rate will be used since this function does not tick.</param>
        protected override void Activate(float _fTickRate = 0)
        {
            // Stays at the origin only if no branch below assigns it; every branch does, so this
            // is just a starting value.
            Vector3 v3TeleportPosition = Vector3.zero;
            if (m_effectData.bUseRoomTarget)
            {
                if (m_effectData.bGeneratePointForRoomTarget)
                {
                    // Looks for a point between v2Range.x and v2Range.y from the owner, with 20
                    // passed as the attempt or sample count; the returned success flag is ignored,
                    // so on failure the out value is used as is.
                    PathfindingHelper.bCalculateRoomPointAroundTarget(
                        PathfindingHelper.GetGridGraphByGraphType((int)m_effectData.ValidGraphType),
                        20,
                        m_effectData.v2Range.x,
                        m_effectData.v2Range.y,
                        m_effectImplementation.m_applicationData.EntityOwner.transform.position,
                        out v3TeleportPosition,
                        m_effectData.bConsiderUnwalkableNodes,
                        m_effectData.bRequiresPath );

                    // Writing the generated point back to the room target means the read below and
                    // any later reader of tRoomTarget see the same position.
                    m_effectImplementation.m_applicationData.EntityOwner.SubComponent<EntityAbilityHandler>().tRoomTarget.position = v3TeleportPosition;
                }


                // Read from the room target in both cases, so without point generation the
                // teleport goes wherever tRoomTarget already sits.
                v3TeleportPosition = m_effectImplementation.m_applicationData.EntityOwner.SubComponent<EntityAbilityHandler>().tRoomTarget.position;
            }
            else if (m_effectData.bUseAIMovementTarget)
            {
                v3TeleportPosition = m_effectImplementation.m_applicationData.EntityOwner.SubComponent<EntityAIAgent>().v3CurrentTaskMovementTarget;
            }
            else
            {
                bool bIsTarget = m_effectImplementation.m_applicationData.AbilityArea.ClosestAffectedTarget != null;
                v3TeleportPosition = m_effectImplementation.m_applicationData.AbilityArea.transform.position;

                // With no target in the area, the area centre may be off the graph, so it is
                // snapped to the nearest node first.
                if (bIsTarget == false)
                {
                    v3TeleportPosition = v3GetClosestPointOnGraph(v3TeleportPosition);
                }
                else
                {
                    //move the teleport position towards the target entity slightly so it does not teleport inside of it
                    Vector3 v3TowardsTargetDirection = (v3TeleportPosition - EntityOwner.transform.position).normalized;
                    // Steps back 0.5 units along the owner-to-area line, toward the owner; for
                    // example an area 4 units away on x lands the unit at 3.5.
                    v3TeleportPosition -= (v3TowardsTargetDirection *= 0.5f);
                }
            }

            EntityOwner.Teleport(v3TeleportPosition, EntityOwner.transform.rotation);

            EntityOwner.InvokeTeleportedByEffectEvent();
        }

        /// <summary>
        /// Gets the closest Position on the Ground Graph of the specified Position.
        /// </summary>
        private Vector3 v3GetClosestPointOnGraph(Vector3 _v3TeleportPosition)
        {
            // Ground maps to graph mask bit 1 and any other graph type to bit 2, so this assumes
            // the ground graph is graph index 0 and the other graph is index 1.
            int iGraphMask = m_effectData.ValidGraphType == EntityAbilities.AbilityBase.GraphType.GroundWalkable ? 1 : 2; //Get the current GraphMask
            NNInfo nnAstar = AstarPath.active.GetNearest(_v3TeleportPosition, new NNConstraint() { graphMask = (GraphMask)iGraphMask }); //Get nearest Walkable node to the _v3TeleportPosition

            // This nearest lookup has no walkable constraint, so the node found may be blocked.
            if (nnAstar.node.Walkable) //If the GraphNode is walkable then this _v3TeleportPosition is walkable
                return nnAstar.position; //return that position

            Vector3 v3TowardsTargetDirection = (_v3TeleportPosition - EntityOwner.transform.position).normalized;
            // Pulls the point 0.5 units back toward the owner before searching again, so the
            // walkable node chosen tends to lie on the owner's side.
            _v3TeleportPosition -= (v3TowardsTargetDirection *= 0.5f);

            // This second lookup accepts walkable nodes only.
            NNConstraint nnConstraint = new NNConstraint();
            nnConstraint.walkable = true;
            nnConstraint.graphMask = (GraphMask)iGraphMask;

            return AstarPath.active.GetNearest(_v3TeleportPosition, nnConstraint).position; //return that position
        }
    }
}
