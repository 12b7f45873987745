// Stand-in for the game's ore deposit (MineRock5, IDestructible) and its hit data (HitData,
// DamageTypes, Skills): the game can't be had here.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface IDestructible
{
}

public class Skills
{
    public enum SkillType
    {
        None,
        Swords,
        Pickaxes
    }
}

public struct DamageTypes
{
    public float m_pickaxe;
}

public class HitData
{
    public DamageTypes m_damage;
    public Skills.SkillType m_skill;
    public Collider m_hitCollider;
    public Character m_attacker;

    public Character GetAttacker() => m_attacker;
}

public class MineRock5 : MonoBehaviour, IDestructible
{
    public class HitArea
    {
        public Collider m_collider;
        public float m_health;
    }

    public string m_name = "Rock";
    public List<HitArea> m_hitAreas = new List<HitArea>();
    public bool m_allDestroyed;

    public int GetAreaIndex(Collider area)
    {
        for (int i = 0; i < m_hitAreas.Count; i++)
            if (m_hitAreas[i].m_collider == area)
                return i;
        return -1;
    }

    /// <summary>
    /// Takes the pickaxe damage from the piece whose collider was hit; a piece at 0 health is
    /// deactivated. Not inlined, so the plug-in's patch always runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        int index = GetAreaIndex(hit.m_hitCollider);
        if (index < 0)
            return;
        HitArea area = m_hitAreas[index];
        area.m_health -= hit.m_damage.m_pickaxe;
        if (area.m_health > 0f)
            return;
        area.m_collider.gameObject.SetActive(false);
        m_allDestroyed = m_hitAreas.TrueForAll(a => a.m_health <= 0f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => m_name;
}
