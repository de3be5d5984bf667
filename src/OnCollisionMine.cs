/*
 * Lowers the terrain where a drill block hits it. On a collision with an object whose MyBlockInfo
 * is named DRILL, it maps the object's position to a heightmap sample as the brushes do. It then
 * lowers a 3 by 3 patch from there by 0.005, which is 1 world unit at the 200-unit height.
 */
using UnityEngine;

namespace BesiegeDeformation
{
    public class OnCollisionMine : MonoBehaviour
    {
        void OnCollisionEnter(Collision c)
        {
            // Any exception is caught and ignored, such as the one raised when the other object
            // has no MyBlockInfo and GetComponent returns null.
            try
            {
                if (c.transform.GetComponent<MyBlockInfo>().blockName == "DRILL")
                {
                    int x = Mathf.RoundToInt(((c.transform.position.x - BesiegeDeformationMod.terrainFinal.transform.position.x) / BesiegeDeformationMod.terrain.size.x) * BesiegeDeformationMod.terrain.heightmapWidth);
                    int y = Mathf.RoundToInt(((c.transform.position.z - BesiegeDeformationMod.terrainFinal.transform.position.z) / BesiegeDeformationMod.terrain.size.z) * BesiegeDeformationMod.terrain.heightmapWidth);

                    float[,] heights = BesiegeDeformationMod.terrain.GetHeights(x, y, 3, 3);
                    for (int i = 0; i < 3; i++)
                    {
                        for (int b = 0; b < 3; b++)
                        {
                            heights[i, b] -= 0.005f;
                        }
                    }
                    BesiegeDeformationMod.terrain.SetHeights(x, y, heights);
                }
            }
            catch
            {

            }
        }
    }
}
