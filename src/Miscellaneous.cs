/// <summary>
/// An item with no attack of its own; attacking simply throws it.
/// </summary>
public class Miscellaneous : Item
{
    public override void Attack()
    {
        Throw();
    }
}
