/// <summary>
/// Electronics that an EMP blast switches off until they recover.
/// </summary>
public interface IEMP
{
    void EMPHit();
    void EMPRecover();
}
