using UnityEngine;

/// <summary>
/// Keys 1 and 2 play the two test sounds: the first at this object's position, and the second at a
/// fixed point 5 units along x.
/// </summary>
public class TestScript : MonoBehaviour {

      /// Tests Sound Effects
      [InspectorNote("Sound Setup", "Press '1' to play testSound1 and '2' to play testSound2")]
      public SoundFXRef testSound1;
      public SoundFXRef testSound2;

      // Use this for initialization
      void Start () {}


      /// <summary> Unity Update Method </summary>
      void Update()
      {

           /// Play the Test Sounds (Optimally in cardboard)
           if (Input.GetKeyDown(KeyCode.Alpha1))
           {
                testSound1.PlaySoundAt(transform.position, 0, 1, 1);
           }
           if (Input.GetKeyDown(KeyCode.Alpha2))
           {
                testSound2.PlaySoundAt(new Vector3(5,0,0), 0, 1, 1);
           }

      } /*< END UPDATE >*/
      

}
