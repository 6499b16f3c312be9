/*
 * Holds one price for a product in a given size and type combination.
 */
using System;
using System.Security.Principal;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using Microsoft.SharePoint.Linq;

public class ProductPrice
{
    public double Price { get; set; }
    public string Size { get; set; }
    public string Type { get; set; }
    
}
