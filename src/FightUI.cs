/*
 * A UIRoot subclass whose Start and Update hooks are both empty.
 */
using UnityEngine;

public class FightUI : UIRoot
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
