/*
 * Mutable vehicle record with a Guid Id, a numeric Id2, a description and a delivery flag. The
 * empty constructor leaves every property at its default.
 */
using System;

namespace Yummy.Equipment;

public class Vehicle
{
    public Guid Id { get; set; }

    public int Id2 { get; set; }
    
    public string Description { get; set; }
    
    public bool IsDelivery { get; set; }

    public Vehicle()
    {
    }
    
    public Vehicle(Guid id, int id2, string description, bool isDelivery)
    {
        Id = id;
        Id2 = id2;
        Description = description;
        IsDelivery = isDelivery;
    }
}
