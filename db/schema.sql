-- NormeRia: the MariaDB databases, tables and first data that the code in src/ uses.
-- Load as root: mysql < db/schema.sql (drops and recreates both databases).
-- Flags compared with 1/0 or parsed as int are INT, never TINYINT(1) (MySql.Data reads that as Boolean).
-- Columns read by the code but left out by one of its INSERTs have defaults.
-- inventarios.fecha is written as '0000-00-00': the default sql_mode (no NO_ZERO_DATE) accepts it.

DROP DATABASE IF EXISTS normeria_prueba3;
CREATE DATABASE normeria_prueba3 CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
DROP DATABASE IF EXISTS gestion_remota;
CREATE DATABASE gestion_remota CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

-- The accounts of Clase_Conexion (conectar: admin; conectar_norvidex: <db-user>), with the code's own password.
CREATE USER IF NOT EXISTS 'admin'@'%' IDENTIFIED BY '<db-password>';
CREATE USER IF NOT EXISTS 'admin'@'localhost' IDENTIFIED BY '<db-password>';
CREATE USER IF NOT EXISTS '<db-user>'@'%' IDENTIFIED BY '<db-password>';
CREATE USER IF NOT EXISTS '<db-user>'@'localhost' IDENTIFIED BY '<db-password>';
GRANT ALL ON normeria_prueba3.* TO 'admin'@'%', 'admin'@'localhost', '<db-user>'@'%', '<db-user>'@'localhost';
GRANT ALL ON gestion_remota.* TO 'admin'@'%', 'admin'@'localhost', '<db-user>'@'%', '<db-user>'@'localhost';

-- ===================== gestion_remota (conexion.conem) =====================
USE gestion_remota;
-- Company data for the PDF headers (Funciones.ObtieneDatosEmpresa); rut as 'rut-dv'.
CREATE TABLE empresa (rut VARCHAR(12), nombre VARCHAR(100), giro VARCHAR(100), direccion VARCHAR(150), ciudad VARCHAR(60), comuna VARCHAR(60), telefonos VARCHAR(60), email VARCHAR(100));
-- Productos/Leer_Producto_Norvidex.
CREATE TABLE existencias (codigo VARCHAR(20) PRIMARY KEY, nombre VARCHAR(150), unidad VARCHAR(20));
-- Informes/Excel_Comisiones_Vendedores.
CREATE TABLE vendedores (referencia INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100),
  comision1 DOUBLE NOT NULL DEFAULT 0, comision2 DOUBLE NOT NULL DEFAULT 0, comision3 DOUBLE NOT NULL DEFAULT 0, comision4 DOUBLE NOT NULL DEFAULT 0);

-- ===================== normeria_prueba3 (conexion.con) =====================
USE normeria_prueba3;

-- Users, access options, parameters (a user's code is his login: one user a code)
CREATE TABLE usuarios (referencia INT AUTO_INCREMENT PRIMARY KEY, codigo VARCHAR(30) NOT NULL, clave VARCHAR(50), nombre VARCHAR(100),
  email VARCHAR(100), password VARCHAR(100), smtp VARCHAR(100), puerto VARCHAR(10), vendedor VARCHAR(10) NOT NULL DEFAULT '0',
  opciones INT NOT NULL DEFAULT 0, chofer INT NOT NULL DEFAULT 0, rut INT, dv CHAR(1), UNIQUE KEY codigo (codigo));
-- One row per page, its path 'Controller/Action' (shown as the menu link).
CREATE TABLE opciones (nombre VARCHAR(100) PRIMARY KEY);
-- Usuarios/AgregarOpcion: INSERT ... ON DUPLICATE KEY UPDATE acceso=1 needs the unique key.
CREATE TABLE permisos (referencia INT AUTO_INCREMENT PRIMARY KEY, usuario VARCHAR(30) NOT NULL, opcion VARCHAR(100) NOT NULL,
  acceso INT NOT NULL DEFAULT 1, UNIQUE KEY usuario_opcion (usuario, opcion));
-- One row; price-list PDFs read the two images as bytes. Columns stay nullable: GuardarParametros binds empty fields as NULL.
CREATE TABLE parametros (iva DOUBLE, tramo1 DOUBLE, tramo2 DOUBLE, topedescuento DOUBLE, valort1 DOUBLE, valort2 DOUBLE,
  email VARCHAR(100), password VARCHAR(100), smtp VARCHAR(100), puerto INT, emailrespuesta VARCHAR(100),
  encabezadoprecios LONGBLOB, footerprecios LONGBLOB, compraminima DOUBLE, tituloNotificacion VARCHAR(100), colorNotificacion VARCHAR(20),
  diasmorosos1 INT, diasmorosos2 INT, diasmorosos3 INT, bandainfo TEXT DEFAULT '', pesotope DOUBLE);

-- Master data
CREATE TABLE operarios (codigo VARCHAR(20) PRIMARY KEY, nombre VARCHAR(100));
CREATE TABLE vendedores (referencia INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100),
  comision1 DOUBLE NOT NULL DEFAULT 0, comision2 DOUBLE NOT NULL DEFAULT 0, comision3 DOUBLE NOT NULL DEFAULT 0, comision4 DOUBLE NOT NULL DEFAULT 0);
CREATE TABLE vehiculos (registro INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100), patente VARCHAR(10));
CREATE TABLE choferes (rut INT PRIMARY KEY, dv CHAR(1), nombre VARCHAR(100), direccion VARCHAR(150), ciudad VARCHAR(60), telefono VARCHAR(20), email VARCHAR(100));
-- Zones (ZonasController): region is a zone name.
CREATE TABLE comunas (codigo INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100), region VARCHAR(100));
-- Reference data that no code writes
CREATE TABLE regions (id INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100));
CREATE TABLE communes (id INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100), region_id INT);
CREATE TABLE familias (codigo INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100));
CREATE TABLE documentos (codigo INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100));
CREATE TABLE condicionese (referencia INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100));
CREATE TABLE condicionesp (referencia INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100));
CREATE TABLE bancos (codigo INT AUTO_INCREMENT PRIMARY KEY, alias VARCHAR(60));
CREATE TABLE plazas (codigo INT AUTO_INCREMENT PRIMARY KEY, alias VARCHAR(60));
-- Banks and places offered by the cheque selectors of Pagos/IngresarPagos (no page of this system writes them).
INSERT bancos (alias) VALUES ('BANCO ESTADO'), ('BANCO DE CHILE'), ('SANTANDER');
INSERT plazas (alias) VALUES ('SANTIAGO'), ('VALPARAISO'), ('CONCEPCION');
CREATE TABLE unidades (nombre VARCHAR(20) PRIMARY KEY);
CREATE TABLE logos (logo LONGBLOB);
-- Company data for the purchase-order PDFs (rut as 'rut-dv').
CREATE TABLE empresa (rut VARCHAR(12), nombre VARCHAR(100), giro VARCHAR(100), direccion VARCHAR(150), ciudad VARCHAR(60), comuna VARCHAR(60), telefonos VARCHAR(60), email VARCHAR(100));

-- Clients and suppliers
CREATE TABLE clientes (referencia INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100), direccion VARCHAR(150), comuna VARCHAR(100), condominio VARCHAR(100),
  telefono VARCHAR(20), email VARCHAR(100), lista INT, anotacionescall TEXT, categoria VARCHAR(20) NOT NULL DEFAULT '', condiciondepago INT NOT NULL DEFAULT 0,
  rut INT NOT NULL DEFAULT 0, dv CHAR(1) NOT NULL DEFAULT '', ciudad VARCHAR(60) NOT NULL DEFAULT '', giro VARCHAR(100) NOT NULL DEFAULT '');
-- rut without dv; comuna/region are ids of communes/regions, condiciondep/condiciondee of condicionesp/condicionese.
CREATE TABLE proveedores (rut INT PRIMARY KEY, dv CHAR(1), nombre VARCHAR(100), direccion VARCHAR(150), comuna INT, region INT, telefonos VARCHAR(60),
  email VARCHAR(100), giro VARCHAR(100), condiciondep INT, condiciondee INT,
  contacto1 VARCHAR(100), cargocontacto1 VARCHAR(60), telefonocontacto1 VARCHAR(20), contacto2 VARCHAR(100), cargocontacto2 VARCHAR(60), telefonocontacto2 VARCHAR(20),
  contacto3 VARCHAR(100), cargocontacto3 VARCHAR(60), telefonocontacto3 VARCHAR(20), plazo INT NOT NULL DEFAULT 0);

-- Products, raw materials (insumos), presentations, procedures
CREATE TABLE productos (codigo VARCHAR(20) PRIMARY KEY, nombre VARCHAR(150), familia INT, nfamilia VARCHAR(100), unidad VARCHAR(20), insumo INT, ninsumo VARCHAR(100),
  precio DOUBLE NOT NULL DEFAULT 0, pesogrs DOUBLE, observaciones VARCHAR(255), presentacion INT NOT NULL DEFAULT 0, indcabezaesquelon INT NOT NULL DEFAULT 0,
  ultmodificacion DATETIME, lista INT NOT NULL DEFAULT 0, preciorestaurant DOUBLE NOT NULL DEFAULT 0, costo DOUBLE NOT NULL DEFAULT 0,
  agotado INT NOT NULL DEFAULT 0, oferta INT NOT NULL DEFAULT 0, venceoferta DATE NOT NULL DEFAULT '2000-01-01', preciooferta DOUBLE NOT NULL DEFAULT 0,
  tipooferta INT NOT NULL DEFAULT 0, pack INT NOT NULL DEFAULT 0);
-- tipo 1 = PESCADOS, else MARISCOS (price-list PDFs).
CREATE TABLE insumos (codigo INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100), tipo INT NOT NULL DEFAULT 0);
-- normeria=1: offered by Productos/GetPresentaciones; new rows default to it.
CREATE TABLE presentaciones (codigo INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100), normeria INT NOT NULL DEFAULT 1);
CREATE TABLE presentacioneshasproductos (presentacionescodigo INT, productoscodigo VARCHAR(20), rendimiento DOUBLE);
CREATE TABLE procedimientos (referencia INT AUTO_INCREMENT PRIMARY KEY, seccion VARCHAR(100), nombre VARCHAR(150), nombrearchivo VARCHAR(255), formato VARCHAR(10), contenido LONGBLOB);

-- Purchase orders (numero computed by the code)
CREATE TABLE ordenes (numero INT PRIMARY KEY, fecha DATE, rut INT, dv CHAR(1), nombre VARCHAR(100), condiciondep INT, condiciondee INT,
  subtotal DOUBLE, afectoiva DOUBLE, exento DOUBLE, iva DOUBLE, total DOUBLE, anulada INT NOT NULL DEFAULT 0, cerrada INT NOT NULL DEFAULT 0,
  vb INT NOT NULL DEFAULT 0, obs VARCHAR(255), obs2 VARCHAR(255) DEFAULT '', fechareg DATETIME, plazo VARCHAR(20));
CREATE TABLE ordenesd (referencia INT AUTO_INCREMENT PRIMARY KEY, numero INT, item INT, codigop VARCHAR(20), fecha DATE, cantidad DOUBLE, unidad VARCHAR(20),
  detalle VARCHAR(150), obs VARCHAR(255), precio DOUBLE, descuento1 DOUBLE, valor DOUBLE, codigov VARCHAR(20), ex INT, recibido DOUBLE NOT NULL DEFAULT 0);

-- Stock books: libro/librod (tipomov 'R' receipt, 'AI' inventory adjustment, 'V' sale), stocks, counts, numbering
CREATE TABLE libro (registro INT AUTO_INCREMENT PRIMARY KEY, empresa VARCHAR(20) NOT NULL DEFAULT '', bodega INT, tipomov VARCHAR(2), comprobante INT, fecha DATE,
  rut INT NOT NULL DEFAULT 0, dv CHAR(1) NOT NULL DEFAULT '', nombre VARCHAR(100), tipodoc INT, numerodoc INT, fechadoc DATE,
  subtotal DOUBLE NOT NULL DEFAULT 0, descuentos DOUBLE NOT NULL DEFAULT 0, afectoiva DOUBLE NOT NULL DEFAULT 0, exento DOUBLE NOT NULL DEFAULT 0,
  iva DOUBLE NOT NULL DEFAULT 0, ila DOUBLE NOT NULL DEFAULT 0, total DOUBLE NOT NULL DEFAULT 0, obs VARCHAR(255) DEFAULT '',
  ordendecompra INT NOT NULL DEFAULT 0, anulado INT NOT NULL DEFAULT 0);
CREATE TABLE librod (referencia INT AUTO_INCREMENT PRIMARY KEY, registro INT, bodega INT, tipomov VARCHAR(2), comprobante INT, item INT, fecha DATE, rut INT,
  tipodoc INT NOT NULL DEFAULT 0, numerodoc INT NOT NULL DEFAULT 0, nrodocref INT, codigo VARCHAR(20), detalle VARCHAR(150), unidad VARCHAR(20),
  cantidad DOUBLE, precio DOUBLE, descuento1 DOUBLE NOT NULL DEFAULT 0, descuento2 DOUBLE, descuento3 DOUBLE, valor DOUBLE,
  codigov VARCHAR(20), cantidadv DOUBLE, unidadv VARCHAR(20), preciov DOUBLE, valorv DOUBLE,
  entradas DOUBLE NOT NULL DEFAULT 0, salidas DOUBLE NOT NULL DEFAULT 0, saldou DOUBLE, saldov DOUBLE, ponderado DOUBLE, obs VARCHAR(255) NOT NULL DEFAULT '');
CREATE TABLE stocks (bodega INT, codigo VARCHAR(20), saldo DOUBLE NOT NULL DEFAULT 0, saldov DOUBLE NOT NULL DEFAULT 0, ponderado DOUBLE NOT NULL DEFAULT 0,
  stockmin DOUBLE NOT NULL DEFAULT 0, stockmax DOUBLE NOT NULL DEFAULT 0, PRIMARY KEY (bodega, codigo));
-- Physical counts: written with fecha '0000-00-00' until applied.
CREATE TABLE inventarios (referencia INT AUTO_INCREMENT PRIMARY KEY, bodega INT, fecha DATE, codigo VARCHAR(20), nombre VARCHAR(150), unidad VARCHAR(20),
  cantidad DOUBLE, precio DOUBLE, valor DOUBLE, obs VARCHAR(255), vb INT NOT NULL DEFAULT 0, aplicado INT NOT NULL DEFAULT 0);
-- Document numbers per bodega and tipomov; the code inserts a missing row itself.
CREATE TABLE correlativos (empresa VARCHAR(20) NOT NULL DEFAULT '', bodega INT, tipomov VARCHAR(2), tipodoc INT, numerodoc INT);

-- Orders (written by another part of the system; tests insert their own rows)
CREATE TABLE pedidos (registro INT AUTO_INCREMENT PRIMARY KEY, tipomov VARCHAR(2) NOT NULL DEFAULT '', tipodoc INT NOT NULL DEFAULT 0, numerodoc INT NOT NULL DEFAULT 0,
  fecha DATE NOT NULL DEFAULT (CURDATE()), telefono VARCHAR(20) NOT NULL DEFAULT '', cliente VARCHAR(100) NOT NULL DEFAULT '',
  direccionenvio VARCHAR(150) NOT NULL DEFAULT '', comunaenvio VARCHAR(100) NOT NULL DEFAULT '', total INT NOT NULL DEFAULT 0,
  vendedor INT NOT NULL DEFAULT 0, operario VARCHAR(20) NOT NULL DEFAULT '', cajas INT NOT NULL DEFAULT 0,
  ok INT NOT NULL DEFAULT 0, anulado INT NOT NULL DEFAULT 0, web INT NOT NULL DEFAULT 0, anotaciones TEXT NOT NULL DEFAULT '');
CREATE TABLE pedidosd (registro INT NOT NULL, tipomov VARCHAR(2) NOT NULL DEFAULT '', codigo VARCHAR(20) NOT NULL DEFAULT '', presentacion INT NOT NULL DEFAULT 0,
  detalle VARCHAR(150) NOT NULL DEFAULT '', unidad VARCHAR(20) NOT NULL DEFAULT '', cantidad DOUBLE NOT NULL DEFAULT 0, cantidadreal DOUBLE NOT NULL DEFAULT 0,
  precio DOUBLE NOT NULL DEFAULT 0, valor INT NOT NULL DEFAULT 0, costo DOUBLE NOT NULL DEFAULT 0);

-- Customer payments: pagos (comprobante per local), pagosd (documents paid), cheques, formapago (how it was paid)
CREATE TABLE pagos (comprobante INT, local INT, fecha DATE, total DOUBLE, vb INT NOT NULL DEFAULT 0);
CREATE TABLE pagosd (registro INT, pedido INT, rut INT, fecha DATE, fechapag DATE, tipodoc INT, numerodoc INT, valor INT NOT NULL DEFAULT 0);
CREATE TABLE cheques (registro INT, local INT, tipodoc INT, numerodoc INT, rut INT, dv CHAR(1), nombre VARCHAR(100), serie VARCHAR(20), numero VARCHAR(20),
  ctacte VARCHAR(30), banco INT, plaza INT, fecha DATE, valor DOUBLE, codver VARCHAR(20), rutgirador VARCHAR(12), dvgirador CHAR(1),
  nombregirador VARCHAR(100), telefonogirador VARCHAR(20), tipo VARCHAR(10), fechapago DATE);
CREATE TABLE formapago (local INT, tipodoc INT, numerodoc INT, fecha DATE, hora DATETIME, rut INT, cliente VARCHAR(100), telefono VARCHAR(20),
  transferencia DOUBLE NOT NULL DEFAULT 0, efectivo DOUBLE NOT NULL DEFAULT 0, chequedia DOUBLE NOT NULL DEFAULT 0, chequefecha DOUBLE NOT NULL DEFAULT 0,
  tarjetacr DOUBLE NOT NULL DEFAULT 0, tarjetadb DOUBLE NOT NULL DEFAULT 0, cuentacte DOUBLE NOT NULL DEFAULT 0, vuelto DOUBLE NOT NULL DEFAULT 0,
  total DOUBLE NOT NULL DEFAULT 0);

-- Quotes; cotizaciones0 holds the last quote number (the code inserts it if missing).
CREATE TABLE cotizaciones (registro INT AUTO_INCREMENT PRIMARY KEY, numero INT, fecha DATE, telefono VARCHAR(20), cliente VARCHAR(100), direccionenvio VARCHAR(150),
  comunaenvio VARCHAR(100), condominioenvio VARCHAR(100), vendedor VARCHAR(10), subtotal DOUBLE, descuentos DOUBLE, exento DOUBLE, afectoiva DOUBLE,
  iva DOUBLE, total DOUBLE NOT NULL DEFAULT 0, obs VARCHAR(255));
CREATE TABLE cotizacionesd (referencia INT AUTO_INCREMENT PRIMARY KEY, registro INT, cliente VARCHAR(100), telefono VARCHAR(20), vendedor VARCHAR(10), fecha DATE,
  codigo VARCHAR(20), detalle VARCHAR(150), cantidad DOUBLE, unidad VARCHAR(20), precio DOUBLE, valor INT, obs VARCHAR(255),
  anulado INT NOT NULL DEFAULT 0, cantidadreal DOUBLE NOT NULL DEFAULT 0, costo DOUBLE NOT NULL DEFAULT 0, presentacion INT NOT NULL DEFAULT 0,
  cabeza INT NOT NULL DEFAULT 0, esquelon INT NOT NULL DEFAULT 0);
CREATE TABLE cotizaciones0 (numero INT);

-- ===================== First data =====================
-- The first user (login admin / admin).
INSERT usuarios SET codigo='admin', clave='admin', nombre='Administrador', email='admin@normeria.local', password='', smtp='', puerto='0', vendedor='0', chofer=0;
-- One option per page of the application.
INSERT opciones (nombre) VALUES
 ('Usuarios/administrador_de_usuarios'), ('Parametros/MantenedorParametros'),
 ('Operarios/administrador_de_operarios'), ('Vendedores/administrador_de_vendedores'), ('Vehiculos/Ingreso_Vehiculo'),
 ('Choferes/Ingreso_Choferes'), ('Zonas/Ingreso_Zonas'), ('Clientes/Ingreso_Clientes'), ('Proveedores/Ingreso_Proveedores'),
 ('Productos/Ingreso_Productos'), ('Productos/Ingreso_Presentaciones'), ('Productos/Lista_de_Precios'),
 ('Productos/Lista_de_PreciosRestaurant'), ('Productos/Lista_de_Precios_Vendedor'), ('Procedimientos/partialListadoProcedimientos'),
 ('OrdenCompras/GenerarOC'), ('OrdenCompras/AprobarOC'), ('OrdenCompras/OrdenesEmitidas'), ('OrdenCompras/OrdenesRechazadas'),
 ('Recepciones/RecepcionInsumo'), ('Recepciones/Libro_Recepciones'),
 ('Inventario/IngresarCarritoInventarioFisico'), ('Inventario/AprobarAjuste'), ('Inventario/GenerarAjuste'),
 ('Inventario/Libro_de_Inventario'), ('Inventario/Libro_de_Recepciones'), ('Inventario/SaldoExistencia'),
 ('Pagos/IngresarPagos'), ('Pagos/AprobarPagos'), ('Pagos/PagosAprobados'), ('Pagos/InformeCaja'), ('Pagos/DeudaPagosCliente'),
 ('Informes/Exportador_Excel'), ('Informes/Exportador_Excel_Comisiones_Operarios'), ('Informes/Exportador_Excel_Comisiones_Vendedores'),
 ('Informes/Margenes_Comunas'), ('Informes/Margenes_Vendedores'), ('Informes/Margenes_Clientes'), ('Informes/Grafico_1'),
 ('Cotizaciones/partialCotizaciones');
-- The first user gets every option.
INSERT permisos (usuario, opcion) SELECT 'admin', nombre FROM opciones;
-- The parameters row (GuardarParametros updates it): mail through the local stand-in (stubs/mail/); blank 1x1 PNG placeholders for the price-list PDF header and footer.
INSERT parametros SET iva=19, tramo1=0, tramo2=0, topedescuento=0, valort1=0, valort2=0, email='normeria@localhost', password='normeria', smtp='localhost', puerto=2525, emailrespuesta='',
  compraminima=0, tituloNotificacion='', colorNotificacion='', diasmorosos1=30, diasmorosos2=60, diasmorosos3=90, pesotope=0,
  encabezadoprecios=0x89504E470D0A1A0A0000000D4948445200000001000000010802000000907753DE0000000C49444154789C63F8FFFF3F0005FE02FE0DEF46B80000000049454E44AE426082,
  footerprecios=0x89504E470D0A1A0A0000000D4948445200000001000000010802000000907753DE0000000C49444154789C63F8FFFF3F0005FE02FE0DEF46B80000000049454E44AE426082;
