/*
 * Keeps an integer health between zero and maxHealth, and sends OnDeath to its own game object
 * when damage brings it to zero.
 */
using UnityEngine;
using Engine.Messaging;

public class Health : MonoBehaviour
{
    public static string OnDeath = "OnDeath";
    public static string OnHealthChanged = "OnHealthChanged";

    public int health, maxHealth;

    public void AddHealth(int add)
    {
        health = Mathf.Min(health + add, maxHealth);
    }


    public void TakeDamage(int damage)
    {
        // Floored at zero, e.g. 5 damage on 3 health gives 0; any hit that leaves health at zero,
        // even when already dead, sends OnDeath again.
        health = Mathf.Max(health - damage, 0);
        if (health == 0)
        {
            gameObject.OnMessage(OnDeath);
        }
    }

    public static void TakeDamage(GameObject go, int damage)
    {
        Health health = go.GetComponent<Health>();
        if (health != null)
        {
            health.TakeDamage(damage);
        }
    }
}
