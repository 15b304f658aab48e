namespace Valnotia.Net.Pay.Tests;
