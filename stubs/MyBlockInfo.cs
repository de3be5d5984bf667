// Stand-in for the game's own block component, which can't be had here: each placed block carries
// one, naming the kind of block.
using UnityEngine;

public class MyBlockInfo : MonoBehaviour
{
    public string blockName;
}
