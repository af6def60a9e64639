/*
 * Starts the WebAssembly example and mounts App into the page's #app element.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Privivan.Blazor.Components.DataGrid.Example;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
await builder.Build().RunAsync();
