public class Miscellaneois : Item
{
    public override void Attack()
    {
        Throw();
    }
}
