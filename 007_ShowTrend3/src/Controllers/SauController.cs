/*
 * Returns the Index and Analog views without passing any model data to them.
 */
using Microsoft.AspNetCore.Mvc;

namespace ShowTrend3.Controllers
{
    public class SauController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }

        public IActionResult Analog()
        {
            return View();
        }
    }
}
