/*
 * Each test starts its own in-memory test server and reads the JSON from /peach/available,
 * /peach/services/{name} or /peach/models. The types after the test class are fixtures, each read
 * by one test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Peach.Core.ApiGenerator.Server.Tests
{
    // The ignore rules are static and every [PeachApi] controller of every loaded assembly is
    // described, so the tests stay in one class (run one at a time) and each uses its own types.
    public class PeachApiTests
    {
        /// <summary>
        /// Builds, starts and queries a fresh app on TestServer, with the caller choosing how the
        /// Peach API is registered on the MVC builder. The await using disposes the app once the
        /// response is read, so no host outlives a test.
        /// </summary>
        private static async Task<T> Get<T>(Func<IMvcBuilder, IMvcBuilder> register, string path)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            register(builder.Services.AddControllers());
            await using var app = builder.Build();
            app.MapControllers();
            await app.StartAsync();
            return await app.GetTestClient().GetFromJsonAsync<T>(path);
        }

        /// <summary>
        /// Registers without a configuration type, so the tests expect no ignore rules to apply.
        /// </summary>
        private static Task<T> Get<T>(string path) => Get<T>(mvc => mvc.RegisterPeachApi(), path);

        /// <summary>
        /// Single throws on zero or several matches, so each lookup also asserts the model is
        /// listed exactly once.
        /// </summary>
        private static Model FindModel(ModelsResult result, string name) => result.Models.Single(x => x.Name == name);

        private static string[] PropertyNames(Model model) => model.Properties.Select(x => x.Name).ToArray();

        [Fact]
        public async Task Available_ListsOnlyPeachApiControllers()
        {
            var list = await Get<ApiDefinitions[]>("/peach/available");

            // The expected name drops the Controller suffix, and Api points at the .pvx
            // description of that service.
            var listed = Assert.Single(list, x => x.Name == "AvailableListed");
            Assert.Equal("/peach/services/AvailableListed.pvx", listed.Api);
            // AvailableHiddenController has no [PeachApi] attribute.
            Assert.DoesNotContain(list, x => x.Name == "AvailableHidden");
        }

        [Fact]
        public async Task Services_DescribesRouteNameAndMethods()
        {
            var shop = await Get<ClassResult>("/peach/services/Shop.pvx");

            Assert.Equal("api/shop", shop.Route);
            Assert.Equal("Shop", shop.Name);
            // Remove and Touch, the two actions whose result types carry no type argument, are
            // expected to be absent.
            Assert.Equal(new[] { "Find", "Save" }, shop.Methods.Select(x => x.Name));
            var find = shop.Methods[0];
            // Find has no HTTP attribute yet is expected as Get, and its return type is the T of
            // ActionResult<T>.
            Assert.Equal(("Get", "ShopItem"), (find.Type, find.ReturnType));
            // Positions count from 0 in declaration order.
            Assert.Equal(new[] { ("id", "Int32", 0), ("name", "String", 1) },
                find.InputParameters.Select(x => (x.Name, x.Type, x.Position)));
            Assert.Equal(("Post", "ShopItem"), (shop.Methods[1].Type, shop.Methods[1].ReturnType));

            // The .pvx suffix, the bare name and the full class name should all give the same
            // description, compared here as serialized JSON.
            var plain = await Get<ClassResult>("/peach/services/Shop");
            var full = await Get<ClassResult>("/peach/services/ShopController");
            Assert.Equal(JsonSerializer.Serialize(shop), JsonSerializer.Serialize(plain));
            Assert.Equal(JsonSerializer.Serialize(shop), JsonSerializer.Serialize(full));

            // Without a Route attribute, the route is expected to be the class name without its
            // Controller suffix.
            Assert.Equal("Unrouted", (await Get<ClassResult>("/peach/services/Unrouted.pvx")).Route);
        }

        [Fact]
        public async Task Models_ListsUsedAndNestedModels()
        {
            var result = await Get<ModelsResult>("/peach/models");
            var names = result.Models.Select(x => x.Name).ToArray();

            // Page comes from Page<Product>. Product, Part, Maker and Country are reached through
            // nesting, including the Part[] array. Supplier and Address come from a POST
            // parameter. Node and Leaf form a cycle. Basket is listed although it derives from
            // List<Fruit>.
            foreach (var name in new[] { "Page", "Product", "Maker", "Country", "Part", "Supplier", "Address", "Node", "Leaf", "Basket", "Fruit" })
                Assert.Contains(name, names);
            // Boolean would come from Add's ActionResult<bool>.
            foreach (var name in new[] { "List", "String", "Int32", "Boolean" })
                Assert.DoesNotContain(name, names);
            // A backtick appears in CLR names of generic types, such as Page`1.
            Assert.DoesNotContain(names, x => x.Contains('`'));
        }

        [Fact]
        public async Task IgnoreRules_ApplyOnlyWithConfiguration()
        {
            var kept = FindModel(await Get<ModelsResult>("/peach/models"), "Account");
            // With no configuration, all six properties stay, in declaration order.
            Assert.Equal(new[] { "Login", "Secret", "Pin", "Profile", "Tags", "Notes" }, PropertyNames(kept));

            var result = await Get<ModelsResult>(mvc => mvc.RegisterPeachApi<AccountConfiguration>(), "/peach/models");

            // IgnoreField removes Secret, Pin and Profile. IgnoreCollections removes Tags and also
            // Notes, which is an array.
            Assert.Equal(new[] { "Login" }, PropertyNames(FindModel(result, "Account")));
            // Profile and Tag are reachable only through ignored properties, so they are expected
            // to vanish too.
            Assert.DoesNotContain(result.Models, x => x.Name == "Profile" || x.Name == "Tag");
        }

        [Fact]
        public async Task Models_NameTypesReadably()
        {
            var shapes = FindModel(await Get<ModelsResult>("/peach/models"), "Shapes");

            // Generic arguments are separated by a bare comma, and a nullable shows as a trailing
            // question mark.
            Assert.Equal(new[] { "List<Int32>", "Int32?", "Dictionary<String,List<Int32>>", "Int32[]", "String" },
                shapes.Properties.Select(x => x.Type));
            // The Dictionary counts as a collection, but String does not, even though it
            // enumerates characters.
            Assert.Equal(new[] { true, false, true, true, false }, shapes.Properties.Select(x => x.IsCollection));
        }
    }

    [PeachApi]
    public class AvailableListedController : ControllerBase { }

    public class AvailableHiddenController : ControllerBase { }

    public class ShopItem { public string Title { get; set; } }

    [PeachApi]
    [Route("api/shop")]
    public class ShopController : ControllerBase
    {
        public ActionResult<ShopItem> Find(int id, string name) => null;
        [HttpPost]
        public ActionResult<ShopItem> Save(ShopItem item) => null;
        public ActionResult Remove(int id) => null;
        public IActionResult Touch() => null;
    }

    [PeachApi]
    public class UnroutedController : ControllerBase { }

    public class Page<T>
    {
        public List<T> Items { get; set; }
        public int Total { get; set; }
    }

    public class Country { public string Code { get; set; } }

    public class Maker { public Country Origin { get; set; } }

    public class Part { public Maker Maker { get; set; } }

    public class Product
    {
        public string Name { get; set; }
        public Part[] Parts { get; set; }
    }

    public class Address { public string City { get; set; } }

    public class Supplier { public List<Address> Addresses { get; set; } }

    [PeachApi]
    public class CatalogController : ControllerBase
    {
        public ActionResult<Page<Product>> List() => null;
        [HttpPost]
        public ActionResult<bool> Add(Supplier supplier) => null;
    }

    public class Leaf { public Node Owner { get; set; } }

    /// <summary>
    /// Node refers to itself twice and is reached back through Leaf.Owner, so model discovery must
    /// stop on cycles.
    /// </summary>
    public class Node
    {
        public Node Parent { get; set; }
        public List<Node> Children { get; set; }
        public Leaf Leaf { get; set; }
    }

    public class Fruit { public string Kind { get; set; } }

    /// <summary>
    /// Basket is itself a collection yet is expected as a model, with Fruit found through its
    /// element type.
    /// </summary>
    public class Basket : List<Fruit> { }

    [PeachApi]
    public class TreeController : ControllerBase
    {
        public ActionResult<Node> Root() => null;
        public ActionResult<Basket> Harvest() => null;
    }

    public class Profile { public string Bio { get; set; } }

    public class Tag { public string Label { get; set; } }

    public class Account
    {
        public string Login { get; set; }
        public string Secret { get; set; }
        public int Pin { get; set; }
        public Profile Profile { get; set; }
        public List<Tag> Tags { get; set; }
        public string[] Notes { get; set; }
    }

    [PeachApi]
    public class AccountsController : ControllerBase
    {
        public ActionResult<Account> Current() => null;
    }

    public class AccountConfiguration : ApiConfiguration
    {
        public override void Configure()
        {
            IgnoreField<Account>(x => x.Secret);
            IgnoreField<Account>(x => x.Pin);
            IgnoreField<Account>(x => x.Profile);
            IgnoreCollections<Account>();
        }
    }

    /// <summary>
    /// The property order matters, because the tests compare types and flags in declaration order.
    /// </summary>
    public class Shapes
    {
        public List<int> Counts { get; set; }
        public int? Limit { get; set; }
        public Dictionary<string, List<int>> Map { get; set; }
        public int[] Sizes { get; set; }
        public string Text { get; set; }
    }

    [PeachApi]
    public class ShapesController : ControllerBase
    {
        public ActionResult<Shapes> Read() => null;
    }
}
