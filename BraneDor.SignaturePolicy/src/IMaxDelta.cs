using System;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// A time window built from four independent parts that together bound how late a repeated
    /// first signature may come.
    /// </summary>
    public interface IMaxDelta
    {
        //Додаткові секунди
        int DeltaSeconds { get; set; }
        //Додаткові хвилини
        int DeltaMinutes { get; set; }
        //Додаткові дні
        int DeltaDays { get; set; }
        //Додаткові години
        int DeltaHours { get; set; }

        //Чи можна робити повторний перший підпис
        bool IsAllowed(DateTime firstSignTime);
    }
}
