/// <summary>
/// An effect that WeatherManager turns on while it rains and off when it stops.
/// </summary>
public interface IWeatherEvent
{
    void Activate();
    void Deactivate();
}
