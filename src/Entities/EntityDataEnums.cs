using System;

namespace ELLEDEX.Entities {
    public static class EntityDataEnums {
        public enum Affiliation {
            Player,                 // Player and Player AI (including Possessed entities)
            PlayerAlly,             // Non-possessable entioties affiliated with the player
            Enemy,                  // Boss, common or elite monsters
            NPC,                    // townspeople, system bot etc.
            Neutral,                // player targeted but neutral
            Puzzle,                 // only used for puzzle
        }

        public enum Disposition {
            Friendly,
            Neutral,
            Hostile,
            Ignored,
        }

        public enum DispositionPreset {
            All,
            Friendly,
            Hostile,
            HostileAndNeutral,
            Neutral,
        }

        /// <summary>
        /// Used to decide which mechanic effects apply to an entity. Keep the order, because the
        /// values are implicit.
        /// </summary>
        public enum EntityMaterial {        // Entity material matters for several gameplay scenarios. Those entity materials should cover that and let us decide on game mechanic effects 
            OrganicFlesh,                           // Living thing that consists of living tissue that has a high water content, smell etc. and bleeds
            OrganicPlant,                           // Plants, wood but NOT Fire
            Metallic,                               // Prone to wiring and rust 
            Rock,                                   // Stone, stony
            Elemental,                              // Element based entites (could also be "Air")
            Magical,                                // Sheer magic, solidified arcane energy, not undead, not phantasmal
            Phantasmal,                             // Mystery, spooky magic, ghosts etc.
            Artificial,                             // Robots, ai's, also synthetic flesh
        }

        public enum EntityType {
            CoreEntity,             // Player and Enemies
            StaticEntity,           // Static Environments Pieces
        }

        /// <summary>
        /// The number ranges refer to the creature's scale. The bounds are shared, so 0.25 is both
        /// Tiny's upper and Small's lower edge.
        /// </summary>
        public enum Size {
            Tiny,               // 0.1 - 0.25
            Small,              // 0.25 - 0.5
            Large,              // 0.5 - 0.9
            Huge,               // 0.9+
        }

        public enum StaticEntityLayer{
            Floor,
            Wall,
            Obstacle,
            Railing,
            EntityGrounded,
        }

        /// <summary>
        /// Flags: an entity can be several subtypes at once, for example Object | LightSource = 33.
        /// Each value is a distinct bit.
        /// </summary>
        [Flags]
        public enum Subtype {
            Object = 1 << 0,        // could be anything but player (destroyable barrels or crates, but also statues)
            Plant = 1 << 1,         // anything that comes from earth and is living
            Animal = 1 << 2,        // / HIDDEN /, animal world, leaf/flora creatures, also "Aquatic" animals. Non sentient
            Human = 1 << 3,         // humans, also robots
            Creature = 1 << 4,      // / HIDDEN /, sentient being that is not human
            LightSource = 1 << 5,   // Emits light that hits walls
        }

        public enum Supertype {
            Inanimate,              // Inanimate or a creature that does not move at all
            Sentient,               // /HIDDEN/ Sentient being
            Living,                 // Lifeform (Plant, Animal, Humanoid)
            Undead                  // /HIDDEN/ Undead
        }

        /// <summary>
        /// NoTier is 0, so an unset tier reads as NoTier. MaxTier closes the list, so new tiers
        /// belong before it.
        /// </summary>
        public enum Tier {
            NoTier,                 // Default
            Tier1,                  // equal to MonsterLevel.Type1
            Tier2,                  // equal to MonsterLevel.Type2
            Tier3,                  // equal to MonsterLevel.Type3
            Tier4,
            MaxTier,
        }
    }
}
