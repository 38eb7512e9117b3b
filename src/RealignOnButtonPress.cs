/*
 * Realigns the spiral to the head through the assigned FxPositionManager on any key or button
 * press, and on the static Cardboard magnet trigger, which is subscribed only when a
 * CardboardMagnetSensor sits on this object.
 */
using UnityEngine;

public class RealignOnButtonPress : MonoBehaviour
{
    public FxPositionManager positionManager;
    
    void Start()
    {
        var magnetSensor = GetComponent<CardboardMagnetSensor>();

        if (magnetSensor != null)
        {
            CardboardMagnetSensor.OnCardboardTrigger += OnCardBoardTrigger;
        }
    }

    void OnDestroy()
    {
        CardboardMagnetSensor.OnCardboardTrigger -= OnCardBoardTrigger;
    }

    void OnCardBoardTrigger()
    {
        Realign();
    }

    void Update()
    {
        if (Input.anyKeyDown)
        {
            Realign();
        }
    }

    private void Realign()
    {
        positionManager.RealignSpiralToHead();
    }
}
