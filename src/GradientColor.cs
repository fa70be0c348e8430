using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>A text's vertical gradient, from its first colour at the top to its second.</summary>
public class GradientColor : UIBehaviour
{
    public Color firstColor = Color.white;
    public Color secondColor = Color.white;
}
