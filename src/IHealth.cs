// Marks a component as the health of an object (HealthBase); src calls nothing through it.
public interface IHealth
{
}
