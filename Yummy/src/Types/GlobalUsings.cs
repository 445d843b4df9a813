global using Yummy.Types;
