public class AnchorAngle
{
    public bool enabled;
    public float value;
}
