/*
 * Base class for support-power projectiles. It has empty virtual hooks for allocating and
 * releasing helpers and for hit reactions, plus a pct slot assigned from code. ColorRenderers
 * writes the tank colour into the "_Color1" property of each listed renderer's material. Reading
 * .material gives each renderer its own material instance.
 */
using UnityEngine;

using JaldaFen;

public class SupportPowerItem : FancyObject
{
    public Renderer[] colorMapRenderers;  // Set in the inspector.
    [HideInInspector]
    public ParticleCollisionTest pct;

    public virtual void AllocateResources (string reference = "")
    {
    }

    public virtual void ReleaseResources ()
    {
    }

    public virtual void OnTankHit (Tank tank)
    {
    }

    public virtual void OnObstacleHit (Obstacle obstacle)
    {
    }

    public void ColorRenderers(Tank tank)
    {
        // Set the color.
        Color color = tank.colour;
        if (this.colorMapRenderers != null)
        {
            for (int i = 0; i < this.colorMapRenderers.Length; i++)
            {
                this.colorMapRenderers[i].material.SetColor("_Color1", color);
            }
        }
    }
}
