/*
 * Runs a web app whose controllers are registered with the Peach API description.
 * ExampleConfiguration sets the ignore rules for the described models, and OrdersController is the
 * one controller marked for description.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Peach.Core.ApiGenerator.Server;

var builder = WebApplication.CreateBuilder(args);
// RegisterPeachApi hangs off the IMvcBuilder from AddControllers. Its type argument names the
// configuration whose Configure declares the ignore rules.
builder.Services.AddControllers().RegisterPeachApi<ExampleConfiguration>();

var app = builder.Build();
app.MapControllers();
app.Run();

public class Customer
{
    public string Name { get; set; }
    public string Password { get; set; }
}

public class Order
{
    public int Id { get; set; }
    public Customer Customer { get; set; }
    public List<string> Tags { get; set; }
}

public class ExampleConfiguration : ApiConfiguration
{
    public override void Configure()
    {
        IgnoreField<Customer>(x => x.Password);
        // Order.Tags is the only collection on Order, so it is the property this rule removes.
        IgnoreCollections<Order>();
    }
}

[PeachApi]
[Route("orders")]
public class OrdersController : ControllerBase
{
    [HttpGet("{id}")]
    public ActionResult<Order> Get(int id) => new Order { Id = id, Customer = new Customer { Name = "Ann" } };

    [HttpPost]
    public ActionResult<Order> Create([FromBody] Order order) => order;
}
